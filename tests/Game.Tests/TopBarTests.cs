using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TopBarTests : EngineFixture
	{
		/// <summary>
		/// The start's top bar over the main menu: the profile's level, name, silver, gold and
		/// cards, the player's avatar on a friend card without its position and name, the
		/// experience hint while the mouse is over the bar; it follows a buy, but not while hidden.
		/// </summary>
		[Fact]
		public void TheTopBarShowsTheProfileAndFollowsABuyButNotWhileItIsHidden()
		{
			MenuScreens2Tests.Boot();
			Profile profile = ProfileManager.Instance.Profile;
			TopPanelController bar = MenuScreens2Tests.Find("01_MainMenu/TopPanel").GetComponent<TopPanelController>();
			Engine.Frame();
			Assert.Equal(profile.Silver.ToString(), bar.silverLabel.text);
			Assert.Equal(profile.Gold.ToString(), bar.goldLabel.text);
			Assert.Equal(Localization.instance.Get("#LEVEL") + ": " + profile.Level, bar.xpLabel.text);
			Assert.Equal(profile.CurrentCollection.Count + "/" + profile.CardLimit, bar.limitLabel.text);
			Assert.Equal("TestPalyer", bar.nameLabel.text);
			FriendsDeckCard avatar = bar.playerAvatar;
			Assert.Same(ResourceManager.Instance.GetAvatarMaterial(profile.Id, profile.AvaratURL), avatar.iconTexture.material);
			Assert.False(avatar.transform.FindChild("Label").GetComponent<UILabel>().enabled);
			Assert.False(avatar.transform.FindChild("Prize").gameObject.activeSelf);

			float percentage;
			UICamera.Hover(bar.expaProgressBar.gameObject, true);
			Assert.True(bar.expHintLabel.enabled);
			Assert.Equal(profile.Exp + "/" + profile.ExpForNextLevel(out percentage), bar.expHintLabel.text);
			UICamera.Hover(bar.expaProgressBar.gameObject, false);
			Assert.False(bar.expHintLabel.enabled);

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
