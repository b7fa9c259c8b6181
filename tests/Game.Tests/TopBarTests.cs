using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TopBarTests : EngineFixture
	{
		[Fact]
		public void TheTopBarShowsTheProfileAndFollowsABuyButNotWhileItIsHidden()
		{
			MenuScreens2Tests.Boot();
			Profile profile = ProfileManager.Instance.Profile;
			TopPanelController bar = MenuScreens2Tests.Build<TopPanelController>("TopPanel", null, null);
			Assert.Equal(profile.Silver.ToString(), bar.silverLabel.text);
			Assert.Equal(profile.CurrentCollection.Count + "/" + profile.CardLimit, bar.limitLabel.text);
			Assert.Equal("TestPalyer", bar.nameLabel.text);

			int silver = profile.Silver, count = profile.CurrentCollection.Count;
			Assert.Null(ProfileManager.Instance.BuyCard(profile.GeneralShop["Stone_tower"]).Error);
			Assert.True(profile.Silver < silver);
			Assert.Equal(profile.Silver.ToString(), bar.silverLabel.text);
			Assert.Equal(count + 1 + "/" + profile.CardLimit, bar.limitLabel.text);

			// A change while the bar is hidden is dropped.
			bar.gameObject.SetActive(false);
			Assert.Null(ProfileManager.Instance.BuyCard(profile.GeneralShop["Stone_tower"]).Error);
			Assert.Equal(count + 1 + "/" + profile.CardLimit, bar.limitLabel.text);
			Assert.Empty(Errors);
		}
	}
}
