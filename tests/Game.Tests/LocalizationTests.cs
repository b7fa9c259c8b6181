/*
 * Checks that LocalizationExt keeps one table per language, with the language set last becoming
 * current. A key missing from the current table comes back as the key itself. Switching language
 * reloads the texts, saves the choice under the "Language" PlayerPref and sends OnLocalize to the
 * UI root's objects. A language that no table holds leaves every key untranslated and saves
 * nothing.
 */
using com.fenbenix.td.resource;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LocalizationTests : EngineFixture
	{
		/// <summary>
		/// Counts the OnLocalize messages reaching the UI root, which is how a language change is
		/// seen to notify the screens.
		/// </summary>
		class Listener : MonoBehaviour
		{
			public int localized;
			void OnLocalize(Localization loc) { localized++; }
		}

		/// <summary>
		/// Pairs are read as key then translation; an odd trailing string is dropped by the integer
		/// halving, so five strings make two items.
		/// </summary>
		static LocalizationSL Table(params string[] pairs)
		{
			var items = new LocalizationItemSL[pairs.Length / 2];
			for (int i = 0; i < items.Length; i++) items[i] = new LocalizationItemSL { key = pairs[2 * i], translation = pairs[2 * i + 1] };
			return new LocalizationSL { data = items };
		}

		[Fact]
		public void ALanguageChangeReloadsTheTextsAndTellsTheScreens()
		{
			var root = SceneObject<UIRoot>("UI Root");
			Listener listener = root.gameObject.AddComponent<Listener>();
			LocalizationExt loc = SceneObject<LocalizationExt>("Localization");

			loc.SetAltLocalization("English", Table("#PLAY", "Play", "#QUIT", "Quit"));
			loc.SetAltLocalization("Russian", Table("#PLAY", "Играть"));
			Assert.Equal("Russian", Localization.instance.currentLanguage);
			Assert.Equal("Играть", Localization.instance.Get("#PLAY"));
			// Russian's table lacks #QUIT, so the key itself is returned rather than English's
			// text.
			Assert.Equal("#QUIT", Localization.instance.Get("#QUIT"));

			int before = listener.localized;
			loc.currentLanguage = "English";
			Assert.Equal("Quit", loc.Get("#QUIT"));
			Assert.Equal("English", PlayerPrefs.GetString("Language"));
			Assert.True(listener.localized > before);
		}

		[Fact]
		public void ALanguageThatNoSourceHoldsEmptiesTheTexts()
		{
			LocalizationExt loc = SceneObject<LocalizationExt>("Localization");
			loc.SetAltLocalization("English", Table("#PLAY", "Play"));

			loc.currentLanguage = "Klingon";

			Assert.Equal("#PLAY", loc.Get("#PLAY"));
			// The failed switch stores no language, unlike the English switch in the test above.
			Assert.False(PlayerPrefs.HasKey("Language"));
		}
	}
}
