using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;
using static Game.Tests.ForgeScreenTests;

namespace Game.Tests
{
	/// <summary>
	/// The forge's evolve sub-panel, built as its prefab gives it, reached by its clicks.
	/// </summary>
	public class EvolveScreenTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// A slot button: its name tells the screen which slot it fills; it sends the screen's handler.
		/// </summary>
		static GameObject SlotButton(string name, EvolutionController evol)
		{
			var button = new GameObject(name);
			button.transform.parent = evol.transform;
			button.AddComponent<BoxCollider>();
			UIButtonMessage message = button.AddComponent<UIButtonMessage>();
			message.target = evol.gameObject;
			message.functionName = "changeButtonHandler";
			return button;
		}

		/// <summary>
		/// The evolution animation: the two cards it shows; its clip's end event calls OnEndAnimation.
		/// </summary>
		static GameObject EvolveAnimation()
		{
			GameObject anim = Template("EvolveAnimation");
			EvolvAnimController controller = anim.AddComponent<EvolvAnimController>();
			controller.infoCardSlot1 = Build<InfoCardController>("Card1", anim.transform, i => { i.cardSprite = Sprite("CardSprite", i.transform); i.creepSprite = Sprite("CreepSprite", i.transform); });
			controller.infoCardSlot2 = Build<InfoCardController>("Card2", anim.transform, i => { i.cardSprite = Sprite("CardSprite", i.transform); i.creepSprite = Sprite("CreepSprite", i.transform); });
			Fill(controller);
			return anim;
		}

		/// <summary>
		/// The menu with the forge, whose evolve sub-panel holds the two card places, the slot
		/// buttons, the split button, the forecast and the card selector; the forge is opened.
		/// </summary>
		static EvolutionController OpenEvolveScreen()
		{
			if (GameObject.Find("GUICamera") == null)
			{
				new GameObject("GUICamera");
			}
			CardSelector selector = Selector();
			GameObject infoCard = InfoCardTemplate();
			InfoCardController popup = InfoCard();
			EvolutionController evol = null;
			UIPanelController evolPanel = Panel("EvolutionPanel");
			UIPanelController forge = Panel("ForgePanel", go =>
			{
				evolPanel.transform.parent = go.transform;
				evol = Build<EvolutionController>("Evolution", evolPanel.transform, e =>
				{
					e.infoCardPrefab = infoCard;
					e.infoCard1Pos = Slots("InfoPos1", e.transform, 1)[0];
					e.infoCard2Pos = Slots("InfoPos2", e.transform, 1)[0];
					e.scController = selector;
					e.evolChangeButton1Big = SlotButton("EvolChangeButton1Big", e).GetComponent<UIButtonMessage>();
					// The small change button by the filled slot one (the big one is then disabled).
					SlotButton("EvolChangeButton1", e);
					e.evolChangeButton2 = SlotButton("EvolChangeButton2", e);
					e.evolChangeButton2Big = SlotButton("EvolChangeButton2Big", e);
					e.evolChangeButton2Big.AddComponent<UISprite>();
					e.splitButton = Build<UIButton>("SplitButton", e.transform, b =>
					{
						b.gameObject.AddComponent<BoxCollider>();
						UIButtonMessage message = b.gameObject.AddComponent<UIButtonMessage>();
						message.target = e.gameObject;
						message.functionName = "splitButtonHandler";
					});
					e.panelController = go.GetComponent<UIPanelController>();
					e.thisPanelController = evolPanel;
					e.infoCardController = popup;
					e.animPrefab = EvolveAnimation();
					e.statsInfoBarPrefab = Template("StatsInfoBar");
					Fill(e.statsInfoBarPrefab.AddComponent<StatsInfoBarController>());
				});
			});
			UIPanelManager menu = Menu(Panel("PlayMenuPanel"), forge);
			evol.panelManager = menu;
			Engine.Frame();
			Go(menu, "ForgePanel");
			return evol;
		}

		/// <summary>
		/// The cards the selector lists.
		/// </summary>
		static Card[] Listed(EvolutionController evol)
		{
			return evol.scController.listSelector.Items.Where(i => i.activeSelf).Select(i => i.GetComponent<MediumCardController>().Card).ToArray();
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

		[Fact]
		public void TheEvolveScreenEvolvesTheTwoChosenCopiesIntoTheBufferTakesTheSilverAndSaves()
		{
			Boot();
			Card first = Profile.CurrentCollection["c2"];
			Card second = BuySecondCopy();
			Assert.True(Profile.CanEvolution(first));
			var sent = new List<ServerActionTypes>();
			ProfileManager.Instance.TransactionCreated += t => sent.Add(t.Action.Type);
			EvolutionController evol = OpenEvolveScreen();
			int silver = Profile.Silver;

			Click(evol.evolChangeButton1Big);
			Pick(evol.scController, first);
			Click(evol.evolChangeButton2Big.transform);
			Pick(evol.scController, second);
			int price = int.Parse(evol.moneyLabel.text);
			Assert.True(price > 0);
			Click(evol.splitButton);
			Click(OpenBox().buttonRight);
			Engine.Frame();
			// The animation's clip ends with its event.
			evol.panelController.GetComponentInChildren<EvolvAnimController>().SendMessage("OnEndAnimation");
			Engine.Frame();

			Assert.Contains(ServerActionTypes.EvolCard, sent);
			Assert.DoesNotContain(first.Id, Profile.CurrentCollection.Keys);
			Assert.DoesNotContain(second.Id, Profile.CurrentCollection.Keys);
			Card evolved = Profile.BufferCollection.Values.Single(c => c.Key == first.Key);
			Assert.Equal(2, evolved.EvolLevel);
			Assert.Same(evolved, evol.infoCardController.CurrentCard);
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
			Boot();
			Card copy = BuySecondCopy();
			EvolutionController evol = OpenEvolveScreen();

			// Level-0 cards (AOE_magic) and enchants are not offered.
			Click(evol.evolChangeButton1Big);
			Assert.Equal(new[] { "c1", "c2", "c3", copy.Id }.OrderBy(id => id), Listed(evol).Select(c => c.Id).OrderBy(id => id));
			Pick(evol.scController, Profile.CurrentCollection["c2"]);
			Click(evol.evolChangeButton2Big.transform);
			Assert.Equal(new[] { copy }, Listed(evol));
			Pick(evol.scController);

			// A card with no second copy: slot two has nothing to offer and says so.
			Assert.False(evol.evolChangeButton1Big.enabled);
			Click(evol.transform.FindChild("EvolChangeButton1"));
			Pick(evol.scController, Profile.CurrentCollection["c1"]);
			Click(evol.evolChangeButton2Big.transform);
			Assert.Equal(Localization.instance.Get("#FORGE_ERROR"), OpenBox().messageLabel.text);
			Click(OpenBox().buttonCenter);
			Engine.Frame();
			Assert.False(evol.splitButton.isEnabled);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheSplitButtonWaitsForBothSlotsAndWithTooLittleSilverOnlySaysSo()
		{
			Boot();
			Card first = Profile.CurrentCollection["c2"];
			Card second = BuySecondCopy();
			EvolutionController evol = OpenEvolveScreen();

			Click(evol.evolChangeButton1Big);
			Pick(evol.scController, first);
			Assert.False(evol.splitButton.isEnabled);
			evol.splitButtonHandler(evol.splitButton.gameObject);
			Assert.Equal(0, OpenBoxes());

			Click(evol.evolChangeButton2Big.transform);
			Pick(evol.scController, second);
			Assert.True(evol.splitButton.isEnabled);
			// One silver short; the silver is checked when the slot is filled, so slot two is changed again.
			Profile.Silver = int.Parse(evol.moneyLabel.text) - 1;
			Click(evol.evolChangeButton2.transform);
			Pick(evol.scController, second);
			Click(evol.splitButton);
			Assert.Equal(Localization.instance.Get("#EVOL_NOT_ENOUGH_SILVER"), OpenBox().messageLabel.text);
			Click(OpenBox().buttonCenter);
			Engine.Frame();

			Assert.Null(evol.panelController.GetComponentInChildren<EvolvAnimController>());
			Assert.True(Profile.CurrentCollection.ContainsKey(first.Id) && Profile.CurrentCollection.ContainsKey(second.Id));
			Assert.DoesNotContain(Profile.BufferCollection.Values, c => c.Key == first.Key);
			Assert.Equal(int.Parse(evol.moneyLabel.text) - 1, Profile.Silver);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
