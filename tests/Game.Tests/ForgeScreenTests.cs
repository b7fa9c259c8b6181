using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The forge's fuse sub-panel of the menu that the start built, reached by clicks from the boot.
	/// </summary>
	public class ForgeScreenTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// The forge's card selector, which the start built.
		/// </summary>
		internal static CardSelector ForgeSelector
		{
			get { return Find("ForgePanel/CardSelector").GetComponent<CardSelector>(); }
		}

		/// <summary>
		/// The cards the forge's selector lists.
		/// </summary>
		internal static Card[] Listed()
		{
			return ForgeSelector.listSelector.Items.Where(i => i.activeSelf).Select(i => i.GetComponent<MediumCardController>().Card).ToArray();
		}

		/// <summary>
		/// The player's picks in the forge's selector: a click on each card's item, then on OK.
		/// </summary>
		internal static void Choose(params Card[] cards)
		{
			foreach (GameObject item in ForgeSelector.listSelector.Items.ToArray())
			{
				if (cards.Contains(item.GetComponent<MediumCardController>().Card))
				{
					UICamera.Click(item);
				}
			}
			Click("ForgePanel/CardSelector/OkButton");
		}

		/// <summary>
		/// The forge's sub-panels' manager, which the start built.
		/// </summary>
		internal static UIPanelManager ForgeTabs
		{
			get { return Find("ForgePanel/Tabs").GetComponent<UIPanelManager>(); }
		}

		/// <summary>
		/// The card popup of the menu that the start built.
		/// </summary>
		internal static InfoCardController Popup
		{
			get { return GameObject.Find("GUICamera").transform.FindChild("InfoCardPrefab").GetComponent<InfoCardController>(); }
		}

		[Fact]
		public void TheFuseScreenFusesTheChosenCardsIntoTheBufferAndTheSourcesGoWhichTheNextStartReads()
		{
			OpenOverMap("ForgeButton", "ForgePanel");
			Shown(ForgeTabs, "FusePanel");
			Card main = Profile.CurrentCollection.Values.First(c => c.Params.Category == CardCategories.Tower && c.Params.Rarity != CardRarity.None);
			Click("FusePanel/ChangeButton1");
			Choose(main);
			Click("FusePanel/ChangeButton2");
			// Cards that add fuse power (Normal cards add none).
			Card[] fuel = Listed().Where(c => c != null && c.Params.FusePower > 0).Take(2).ToArray();
			Assert.NotEmpty(fuel);
			Choose(fuel);
			Assert.True(Find("FusePanel/FuseSplitButton").GetComponent<UIButton>().isEnabled);
			Click("FusePanel/FuseSplitButton");
			Click(OpenBox().buttonRight);
			Engine.Frame();

			Assert.DoesNotContain(main.Id, Profile.CurrentCollection.Keys);
			Assert.All(fuel, c => Assert.DoesNotContain(c.Id, Profile.CurrentCollection.Keys));
			Card fused = Profile.BufferCollection.Values.Single(c => c.Key == main.Key);
			Assert.True(fused.FuseLevel > main.FuseLevel);
			// The animation plays out; the popup then shows the fused card to collect.
			Assert.True(Engine.RunUntil(() => Popup.gameObject.activeSelf && Popup.CurrentCard == fused, 2000), "the fused card was not shown");
			Assert.True(Popup.collectButton.IsVisible);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(fused.FuseLevel, Profile.BufferCollection[fused.Id].FuseLevel);
			Assert.False(Profile.CurrentCollection.ContainsKey(main.Id));
		}

		[Fact]
		public void ACardBeyondTheFirstFiveFusesWithItsStatsForecastAndShowsThemInThePopup()
		{
			OpenMap();
			Card main = ProfileHelper.CreateCard(Cards.Cone_tower);
			Profile.CurrentCollection.Add(main.Id, main);
			Click("LevelSelectPanel/Buttons/ForgeButton");
			Shown(SecondaryMenu, "ForgePanel");
			Click("FusePanel/ChangeButton1");
			Choose(main);
			Click("FusePanel/ChangeButton2");
			Choose(Listed().Where(c => c != null && c.Params.FusePower > 0).Take(2).ToArray());
			// The forecast's line of the stats the fuse raises.
			Assert.Contains("\n(", ForgeTabs.CurrentPanel.GetComponent<FuseController>().forecastLabel.text);
			Click("FusePanel/FuseSplitButton");
			Click(OpenBox().buttonRight);

			Assert.True(Engine.RunUntil(() => Popup.gameObject.activeSelf && Popup.CurrentCard?.Key == Cards.Cone_tower, 2000), "the fused card was not shown");
			Assert.All(new[] { Popup.param1ValueLabel, Popup.param2ValueLabel, Popup.param3ValueLabel }, l => Assert.NotEqual("0", l.text));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
