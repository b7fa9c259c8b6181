using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;
using static Game.Tests.ForgeScreenTests;

namespace Game.Tests
{
	/// <summary>
	/// The forge's evolution sub-panel of the menu that the start built, reached by clicks from the
	/// boot, and a tower card evolved there in a level.
	/// </summary>
	public class EvolveScreenTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// The evolution sub-panel, which the start built.
		/// </summary>
		static EvolutionController Evol
		{
			get { return Find("ForgePanel/EvolutionPanel").GetComponent<EvolutionController>(); }
		}

		/// <summary>
		/// From the boot, the map's ForgeButton opens the forge, whose tab opens its evolution.
		/// </summary>
		static void OpenEvolveScreen()
		{
			OpenOverMap("ForgeButton", "ForgePanel");
			Click("ForgePanel/Tabs/EvolutionTab");
			Shown(ForgeTabs, "EvolutionPanel");
		}

		/// <summary>
		/// A second Stone_tower bought from the shop, so the profile's Stone_tower can evolve.
		/// </summary>
		static Card BuySecondCopy()
		{
			ITransaction bought = ProfileManager.Instance.BuyCard(Profile.GeneralShop["Stone_tower"]);
			Assert.True(bought.IsDone && bought.Error == null);
			return Profile.CurrentCollection[(bought.GetResult() as ReturnActionResult).Return];
		}

		/// <summary>
		/// The two cards put in the slots by their big change buttons, the split button and the
		/// dialog's Yes clicked.
		/// </summary>
		static void Evolve(Card first, Card second)
		{
			Click("EvolutionPanel/EvolChangeButton1Big");
			Choose(first);
			Click("EvolutionPanel/EvolChangeButton2Big");
			Choose(second);
			Click("EvolutionPanel/EvolSplitButton");
			Click(OpenBox().buttonRight);
		}

		[Fact]
		public void TheEvolveScreenEvolvesTheTwoChosenCopiesIntoTheBufferTakesTheSilverAndSaves()
		{
			OpenEvolveScreen();
			Card first = Profile.CurrentCollection["c2"];
			Card second = BuySecondCopy();
			Assert.True(Profile.CanEvolution(first));
			var sent = new List<ServerActionTypes>();
			ProfileManager.Instance.TransactionCreated += t => sent.Add(t.Action.Type);
			int silver = Profile.Silver;

			Click("EvolutionPanel/EvolChangeButton1Big");
			Choose(first);
			Click("EvolutionPanel/EvolChangeButton2Big");
			Choose(second);
			int price = int.Parse(Evol.moneyLabel.text);
			Assert.True(price > 0);
			Click("EvolutionPanel/EvolSplitButton");
			Click(OpenBox().buttonRight);
			// The animation's clip ends with its event, which sends the evolution.
			Assert.True(Engine.RunUntil(() => sent.Contains(ServerActionTypes.EvolCard), 200), "the animation did not end");
			Engine.Frame();

			Assert.DoesNotContain(first.Id, Profile.CurrentCollection.Keys);
			Assert.DoesNotContain(second.Id, Profile.CurrentCollection.Keys);
			Card evolved = Profile.BufferCollection.Values.Single(c => c.Key == first.Key);
			Assert.Equal(2, evolved.EvolLevel);
			Assert.Same(evolved, Evol.infoCardController.CurrentCard);
			Assert.Equal(silver - price, Profile.Silver);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(2, Profile.BufferCollection[evolved.Id].EvolLevel);
			Assert.False(Profile.CurrentCollection.ContainsKey(first.Id) || Profile.CurrentCollection.ContainsKey(second.Id));
			Assert.Equal(silver - price, Profile.Silver);
		}

		static int OpenBoxes()
		{
			return MessageBoxManager.Instance.GetComponentsInChildren<MessageBoxController>().Count(b => b.gameObject.activeInHierarchy);
		}

		[Fact]
		public void SlotOneOffersTheEvolvableTowersAndMagicAndSlotTwoOnlyTheOtherCopiesOfSlotOnesCard()
		{
			OpenEvolveScreen();
			Card copy = BuySecondCopy();

			// Level-0 cards (AOE_magic) and enchants are not offered.
			Click("EvolutionPanel/EvolChangeButton1Big");
			Assert.Equal(new[] { "c1", "c2", "c3", copy.Id }.OrderBy(id => id), Listed().Select(c => c.Id).OrderBy(id => id));
			Choose(Profile.CurrentCollection["c2"]);
			Click("EvolutionPanel/EvolChangeButton2Big");
			Assert.Equal(new[] { copy }, Listed());
			Choose();

			// A card with no second copy: slot two has nothing to offer and says so.
			Assert.False(Evol.evolChangeButton1Big.enabled);
			Click("EvolutionPanel/EvolChangeButton1");
			Choose(Profile.CurrentCollection["c1"]);
			Click("EvolutionPanel/EvolChangeButton2Big");
			Assert.Equal(Localization.instance.Get("#FORGE_ERROR"), OpenBox().messageLabel.text);
			Click(OpenBox().buttonCenter);
			Engine.Frame();
			Assert.False(Evol.splitButton.isEnabled);
			// Once the shop is open, the box offers it too.
			Profile.openAllPanels = true;
			Click("EvolutionPanel/EvolChangeButton2Big");
			Click(OpenBox().buttonRight);
			Shown(SecondaryMenu, "ShopPanel");
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheSplitButtonWaitsForBothSlotsAndWithTooLittleSilverOnlySaysSo()
		{
			OpenEvolveScreen();
			Card first = Profile.CurrentCollection["c2"];
			Card second = BuySecondCopy();

			Click("EvolutionPanel/EvolChangeButton1Big");
			Choose(first);
			Assert.False(Evol.splitButton.isEnabled);
			Click("EvolutionPanel/EvolSplitButton");
			Assert.Equal(0, OpenBoxes());

			Click("EvolutionPanel/EvolChangeButton2Big");
			Choose(second);
			Assert.True(Evol.splitButton.isEnabled);
			// One silver short; the silver is checked when the slot is filled, so slot two is changed again.
			Profile.Silver = int.Parse(Evol.moneyLabel.text) - 1;
			Click("EvolutionPanel/EvolChangeButton2");
			Choose(second);
			Click("EvolutionPanel/EvolSplitButton");
			Assert.Equal(Localization.instance.Get("#EVOL_NOT_ENOUGH_SILVER"), OpenBox().messageLabel.text);
			Click(OpenBox().buttonCenter);
			Engine.Frame();

			Assert.Null(Find("ForgePanel").GetComponentInChildren<EvolvAnimController>());
			Assert.True(Profile.CurrentCollection.ContainsKey(first.Id) && Profile.CurrentCollection.ContainsKey(second.Id));
			Assert.DoesNotContain(Profile.BufferCollection.Values, c => c.Key == first.Key);
			Assert.Equal(int.Parse(Evol.moneyLabel.text) - 1, Profile.Silver);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void ATowerCardEvolvedInTheForgeAndPutInTheDeckGivesInALevelATowerTheTowerMenuUpgrades()
		{
			OpenEvolveScreen();
			// Two Shoot_towers besides the deck's (c1), from the game's console.
			ConsoleManager console = HostConsole.Create();
			HostConsole.Type(console, "addcard Shoot_tower");
			HostConsole.Type(console, "addcard Shoot_tower");
			Card[] copies = Profile.CurrentCollection.Values.Where(c => c.Key == Cards.Shoot_tower && c.Id != "c1").ToArray();
			Assert.Equal(2, copies.Length);

			Evolve(copies[0], copies[1]);
			InfoCardController popup = Popup;
			Assert.True(Engine.RunUntil(() => popup.gameObject.activeSelf && popup.CurrentCard != null && popup.CurrentCard.Key == Cards.Shoot_tower, 200), "the evolved card was not shown");
			Assert.Equal(2, popup.CurrentCard.EvolLevel);
			// Its Collect takes the card into the collection; the deck keeps c1.
			Click(popup.collectButton);
			Assert.True(Engine.RunUntil(() => !popup.gameObject.activeSelf, 100));
			Card evolved = Profile.CurrentCollection.Values.Single(c => c.Key == Cards.Shoot_tower && c.EvolLevel == 2);
			Assert.False(Profile.CardInDeck(evolved));
			// The forge closed, the collection puts it in the deck's first tower slot.
			Click("ForgePanel/CloseButton");
			Click("LevelSelectPanel/Buttons/CollectionButton");
			Shown(SecondaryMenu, "CollectionPanel");
			PanelCollectionController collection = Find("SecondaryMenu/CollectionPanel").GetComponent<PanelCollectionController>();
			UICamera.Click(collection.listTower.Items.Single(i => i.GetComponent<MediumCardController>().Card.Id == evolved.Id));
			Click("TowerDeck/Grid/DeckTower_0");
			Assert.Equal(evolved.Id, Profile.TowerDeck[0].CardId);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));

			// The next start reads the deck back; its tower, dragged from the deck bar onto a tile.
			Engine.Reset();
			LevelSessionTests.LoadL1();
			DeckBarTests.Play();
			SessionDeckCardUIButton card = DeckBarTests.Bar(CardCategories.Tower).DeckCards.Single(c => c.cardItem.Key == Cards.Shoot_tower);
			Assert.Equal(evolved.Id, card.cardItem.Id);
			GameObject tile = GameObject.Find("t_2_0");
			UICamera.Drag(card.gameObject, new Vector2(0, 60), tile);
			BaseTowerEntity tower = Assert.IsType<BaseTowerEntity>(tile.GetComponent<MapWaypointEntity>().occupiedBy);
			Assert.Equal(2, tower.CardItem.EvolLevel);

			// The tower menu's upgrade button upgrades it.
			UICamera.Click(tile);
			Transform upgrade = GameObject.Find("TowerUpgradePanel").GetComponentsInChildren<Transform>(true).First(t => t.name == "UpgradeButton");
			Assert.True(upgrade.GetComponent<BoxCollider>().enabled);
			UICamera.Click(upgrade.gameObject);
			Assert.Equal(0, tower.UpgradeLevel);
			Assert.Empty(Errors);
		}
	}
}
