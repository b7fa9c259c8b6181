/*
 * Builds a GlobalPreferences scene object from an inline preferences XML and checks its three
 * lookups. Plain items are found by name, range items by a value lying between their from and to,
 * and rg items by name and id; a missing key answers null unless a default string is given.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PreferencesTests : EngineFixture
	{
		const string File = @"<?xml version=""1.0"" encoding=""utf-8""?>
<PreferencesSL name=""test"">
  <data>
    <item name=""cardsLimit"">60</item>
    <item name=""salePercent"">0.5</item>
    <item name=""buildVersion"">1.2.3</item>
  </data>
  <range_data>
    <item name=""Multiplier"" from=""0"" to=""10"">1.5</item>
    <item name=""Multiplier"" from=""10"" to=""20"">2</item>
  </range_data>
  <rg_data>
    <item name=""oneMoreBtnPriceBooster"" id=""2"">300</item>
  </rg_data>
</PreferencesSL>";

		[Fact]
		public void TheSceneObjectReadsItsFileAndAnswersByKeyRangeAndId()
		{
			// The asset text is prefixed with a byte-order mark, and every lookup below must still
			// find its item.
			SceneObject<GlobalPreferences>("GlobalPreferences", p => p.preferencesFile = new TextAsset("\uFEFF" + File));

			GlobalPreferences prefs = GlobalPreferences.Instance;
			Assert.Equal(60, prefs.GetValue("cardsLimit").ToInt());
			Assert.Equal(0.5f, prefs.GetValue("salePercent").ToFloat());
			Assert.Null(prefs.GetValue("missing"));
			// The default "7" is returned when no item has the key.
			Assert.Equal(7, prefs.GetValue("missing", "7").ToInt());
			Assert.Equal("1.2.3", prefs.GetVersion());
			// 5 lies in the first item's 0 to 10 and 15 in the second's 10 to 20; 25 is in neither
			// range, so the answer is null.
			Assert.Equal(1.5f, prefs.GetFirstRangeValue("Multiplier", 5f).ToFloat());
			Assert.Equal(2f, prefs.GetFirstRangeValue("Multiplier", 15f).ToFloat());
			Assert.Null(prefs.GetFirstRangeValue("Multiplier", 25f));
			Assert.Equal(300, prefs.GetRGPrice4Btn("oneMoreBtnPriceBooster", 2).ToInt());
			Assert.Null(prefs.GetRGPrice4Btn("oneMoreBtnPriceBooster", 3));
		}
	}
}
