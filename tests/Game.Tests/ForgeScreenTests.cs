using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The forge's fuse sub-panel, built as its prefab gives it, reached by its clicks.
	/// </summary>
	public class ForgeScreenTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// A medium card as the lists show it: the card and its drag detector.
		/// </summary>
		internal static GameObject MediumCard(string name)
		{
			GameObject card = Template(name);
			Card(card);
			card.AddComponent<DragDirect>();
			return card;
		}

		internal static GameObject InfoCardTemplate()
		{
			GameObject info = Template("InfoCardPrefab");
			InfoCardController controller = info.AddComponent<InfoCardController>();
			controller.cardSprite = Sprite("CardSprite", info.transform);
			controller.creepSprite = Sprite("CreepSprite", info.transform);
			Fill(controller);
			return info;
		}

		internal static Transform[] Slots(string name, Transform parent, int count)
		{
			return Enumerable.Range(0, count).Select(i =>
			{
				var slot = new GameObject(name + i);
				slot.transform.parent = parent;
				return slot.transform;
			}).ToArray();
		}

		/// <summary>
		/// The selector: its list of medium cards, the filter over it, the slide.
		/// </summary>
		internal static CardSelector Selector()
		{
			var go = new GameObject("CardSelector");
			go.SetActive(false);
			var listGo = new GameObject("List");
			listGo.transform.parent = go.transform;
			Build<UIGrid>("Grid", listGo.transform, null);
			UIListHelper list = listGo.AddComponent<UIListHelper>();
			list.itemPrefab = MediumCard("SelectorCard");
			CardSelector selector = go.AddComponent<CardSelector>();
			selector.listSelector = list;
			selector.cardFilter = go.AddComponent<CardFilter>();
			selector.cardFilter.list = list;
			// The filter's three buttons.
			selector.cardFilter.filterPanel = new List<CardFilter.TypeFilter> { CardFilter.TypeFilter.Rarity, CardFilter.TypeFilter.Power, CardFilter.TypeFilter.Chronology };
			Fill(selector);
			// The filter's buttons, each with its arrow.
			var buttons = new GameObject("Grid");
			buttons.transform.parent = go.transform;
			foreach (string key in new[] { "1", "2", "3" })
			{
				var button = new GameObject(key);
				button.transform.parent = buttons.transform;
				new GameObject("ButtonArrow").transform.parent = button.transform;
			}
			go.SetActive(true);
			return selector;
		}

		/// <summary>
		/// The fuse animation: the main card's place, the six cards' places, the effects.
		/// </summary>
		static GameObject FuseAnimation(GameObject infoCard, GameObject mediumCard)
		{
			GameObject anim = Template("FuseAnimation");
			FuseAnimationController controller = anim.AddComponent<FuseAnimationController>();
			controller.infoCardPrefab = infoCard;
			controller.mediumCardPrefab = mediumCard;
			controller.mediumCardPositions = Slots("Pos", anim.transform, 6);
			controller.mainCardContainer = Slots("Main", anim.transform, 1)[0];
			Fill(controller);
			return anim;
		}

		internal static void Pick(CardSelector selector, params Card[] cards)
		{
			foreach (GameObject item in selector.listSelector.Items)
			{
				MediumCardController card = item.GetComponent<MediumCardController>();
				if (cards.Contains(card.Card))
				{
					card.IsChecked = true;
				}
			}
			selector.PressOK();
		}

		[Fact]
		public void TheFuseScreenFusesTheChosenCardsIntoTheBufferAndTheSourcesGo()
		{
			Boot();
			if (GameObject.Find("GUICamera") == null)
			{
				new GameObject("GUICamera");
			}
			CardSelector selector = Selector();
			GameObject infoCard = InfoCardTemplate();
			GameObject mediumCard = MediumCard("MediumCard");
			InfoCardController popup = InfoCard();
			FuseController fuse = null;
			UIPanelController fusePanel = Panel("FusePanel");
			UIPanelController forge = Panel("ForgePanel", go =>
			{
				fusePanel.transform.parent = go.transform;
				fuse = Build<FuseController>("Fuse", fusePanel.transform, f =>
				{
					f.infoCardPrefab = infoCard;
					f.infoCardPos = Slots("InfoPos", f.transform, 1)[0];
					f.mediumCardPrefab = mediumCard;
					f.slotPosList = Slots("Slot", f.transform, 6);
					f.framesList = Slots("Frame", f.transform, 6).Select(t => t.gameObject.AddComponent<UISprite>()).ToArray();
					f.scController = selector;
					// The buttons: their image button and collider, and the fuse as their target.
					f.changeButton1 = Build<UIButtonMessage>("ChangeButton1", f.transform, null);
					f.changeButton2 = Build<UIButtonMessage>("ChangeButton2", f.transform, null);
					foreach (UIButtonMessage button in new[] { f.changeButton1, f.changeButton2 })
					{
						button.gameObject.AddComponent<UIImageButton>();
						button.gameObject.AddComponent<BoxCollider>();
						button.target = f.gameObject;
						button.functionName = "changeButtonHandler";
					}
					f.splitButton = Build<UIButton>("SplitButton", f.transform, b => b.gameObject.AddComponent<BoxCollider>());
					f.panelController = go.GetComponent<UIPanelController>();
					f.thisPanelController = fusePanel;
					f.infoCardController = popup;
					f.animPrefab = FuseAnimation(infoCard, mediumCard);
					f.statsInfoBarPrefab = Template("StatsInfoBar");
					Fill(f.statsInfoBarPrefab.AddComponent<StatsInfoBarController>());
				});
			});
			UIPanelManager menu = Menu(Panel("PlayMenuPanel"), forge);
			fuse.panelManager = menu;
			Engine.Frame();

			Go(menu, "ForgePanel");
			Card main = Profile.CurrentCollection.Values.First(c => c.Params.Category == CardCategories.Tower && c.Params.Rarity != CardRarity.None);
			Click(fuse.changeButton1);
			Pick(selector, main);
			Click(fuse.changeButton2);
			// Cards that add fuse power (Normal cards add none).
			Card[] fuel = selector.listSelector.Items.Select(i => i.GetComponent<MediumCardController>().Card).Where(c => c != null && c.Params.FusePower > 0).Take(2).ToArray();
			Assert.NotEmpty(fuel);
			Pick(selector, fuel);
			Assert.True(fuse.splitButton.isEnabled);
			fuse.splitButtonHandler(fuse.splitButton.gameObject);
			Click(OpenBox().buttonRight);
			Engine.Frame();

			Assert.DoesNotContain(main.Id, Profile.CurrentCollection.Keys);
			Assert.All(fuel, c => Assert.DoesNotContain(c.Id, Profile.CurrentCollection.Keys));
			Card fused = Profile.BufferCollection.Values.Single(c => c.Key == main.Key);
			Assert.True(fused.FuseLevel > main.FuseLevel);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
