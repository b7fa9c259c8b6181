using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The talents screen and the forge, built as their prefabs give them, reached by their clicks.
	/// </summary>
	public class ForgeAndTalentScreensTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// A talent cell: the checkbox and the two-tween container on the root, the item under it.
		/// </summary>
		static GameObject TalentIcon()
		{
			GameObject root = Template("TalentIcon");
			var check = root.AddComponent<UICheckbox>();
			check.checkSprite = Build<UISprite>("Check", root.transform, null);
			root.AddComponent<UITweenContainer>().vector3Tweens = new[] { new UITweenContainer.TargetTweenVector3(), new UITweenContainer.TargetTweenVector3() };
			var item = new GameObject("Item");
			item.transform.parent = root.transform;
			Fill(item.AddComponent<TalentItemController>());
			// The checkbox tells its item it was checked.
			check.eventReceiver = item;
			return root;
		}

		[Fact]
		public void TheTalentsBuyButtonBuysTheChosenTalentWhichTheNextStartReads()
		{
			Boot();
			// The labels the deck finds by name.
			foreach (string label in new[] { "requiredText", "talentName", "talentDescription", "BuyGold", "Buy" })
			{
				Build<UILabel>(label, null, null);
			}
			GameObject strip = Template("Strip");
			Build<UILabel>("Level", strip.transform, null);
			GameObject iconPrefab = TalentIcon();
			var menuGo = new GameObject("TalentsMenu");
			menuGo.SetActive(false);
			TalentsGridController grid = Build<TalentsGridController>("Grid", menuGo.transform, g =>
			{
				g.talentIconPrefab = iconPrefab;
				g.grid = g.gameObject.AddComponent<UIGrid>();
			});
			var holder = new GameObject("DeckHolder");
			holder.transform.parent = menuGo.transform;
			TalentDeckController deck = Build<TalentDeckController>("TalentsDeck", holder.transform, d => d.talentIconPrefab = iconPrefab);
			deck.plusButton.name = "PlusButton";
			TalentMenuController menu = menuGo.AddComponent<TalentMenuController>();
			menu.grid = grid;
			menu.talentGridStripPrefab = strip;
			menu.talentGridStripPapa = Build<UIGrid>("Strips", menuGo.transform, null).transform;
			menuGo.SetActive(true);
			// The grid's cells, made in the menu's Start, start on the next frame.
			Engine.Frame();
			Engine.Frame();
			int gold = Profile.Gold;
			Talent talent = Profile.Talents["1"];
			Assert.Equal(0, talent.Level);

			Assert.Equal(Profile.Talents.Count, grid._talentIconsList.Count);
			grid.SetActiveTalent("1");
			Assert.Same(talent, deck.ActiveTalent);
			Click(deck.plusButton);
			Click(OpenBox().buttonRight);
			Engine.Frame();
			Assert.Equal(1, Profile.Talents["1"].Level);
			Assert.Equal(gold - talent.TalentSL.price, Profile.Gold);
			Assert.Empty(Errors);

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(1, Profile.Talents["1"].Level);
			Assert.Equal(gold - talent.TalentSL.price, Profile.Gold);
		}
	}
}
