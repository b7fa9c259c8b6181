/*
 * Drives the in-session tower menu and the hint popups through simulated clicks and checks the
 * gold, tile occupation and widget labels and states that follow. The menu tests start from
 * PlaceTowers, which loads Level01 and builds evolved Shoot_towers, then click a tile so that the
 * menu's alteringTower points at that tower before its buttons are pressed. Gold is re-read from
 * the game manager's current modifier, so each expectation is a difference from a value read
 * before the click. The hint tests boot the start screen instead and work through HintManager,
 * checking its tint and the arrows or notice it builds, and every test ends by asserting that
 * Errors is empty.
 */
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TowerMenuAndHintsTests : EngineFixture
	{
		/// <summary>
		/// Read again on every access, so a value taken before an action and one taken after it
		/// give the gold at those two moments.
		/// </summary>
		static float Gold
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue; }
		}

		static SessionTowerMenuUIPanelController Menu
		{
			get { return GameObject.Find("TowerUpgradePanel").GetComponent<SessionTowerMenuUIPanelController>(); }
		}

		/// <summary>
		/// The true argument includes inactive children, so widgets that are hidden at the time,
		/// such as MaxLabel, are still found; First throws if no child has the name.
		/// </summary>
		static T MenuWidget<T>(string name) where T : Component
		{
			return Menu.GetComponentsInChildren<Transform>(true).First(t => t.name == name).GetComponent<T>();
		}

		static FieldTileEntity Tile(string name)
		{
			return GameObject.Find(name).GetComponent<FieldTileEntity>();
		}

		/// <summary>
		/// Level01 from the start with a Shoot_tower (its card evolved enough for its one upgrade) on each
		/// named tile.
		/// </summary>
		static BaseTowerEntity[] PlaceTowers(params string[] tiles)
		{
			LevelSessionTests.LoadL1();
			// Null slots in the deck are skipped; the same card object is used for every tile, so
			// all towers share its EvolLevel.
			Card card = ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Tower).First(c => c != null && c.Key == Cards.Shoot_tower);
			card.EvolLevel = 2;
			return tiles.Select(tile => MapManager.Instance.PlaceTower(card, Tile(tile))).ToArray();
		}

		[Fact]
		public void ClickingAPlacedTowerOpensTheMenuWithItsSaleAndUpgradePrices()
		{
			BaseTowerEntity tower = PlaceTowers("t_2_0")[0];
			// The click goes to the tile the tower stands on, not to the tower itself.
			UICamera.Click(Tile("t_2_0").gameObject);
			Assert.Same(tower, Menu.alteringTower);
			// The tower cost 30, so the sale gives back 15.
			Assert.Equal("15", MenuWidget<UILabel>("SellLabel").text); // half the price back
			Assert.Equal("20", MenuWidget<UILabel>("UpgradeLabel").text);
			// 100 gold at the start less the 30 paid leaves 70, enough for the price of 20.
			Assert.True(MenuWidget<BoxCollider>("UpgradeButton").enabled); // 70 gold
			Assert.False(MenuWidget<UILabel>("MaxLabel").enabled);
			Assert.Equal("Tower_menu_x2", MenuWidget<UISprite>("IconX2").spriteName);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheUpgradeButtonBuysTheNextUpgradeForItsPriceAndTheMenuThenShowsMax()
		{
			BaseTowerEntity tower = PlaceTowers("t_2_0")[0];
			UICamera.Click(Tile("t_2_0").gameObject);
			float gold = Gold;
			UICamera.Click(MenuWidget<Transform>("UpgradeButton").gameObject);
			// A tower starts at UpgradeLevel -1, so its first upgrade brings it to 0.
			Assert.Equal(0, tower.UpgradeLevel);
			Assert.Equal(gold - 20, Gold);
			Assert.Equal(1, GameManager.Instance.SessionState.CreateSessionAction().Towers.First(t => t.CardKey == Cards.Shoot_tower).Up1Count);
			// Shoot_tower has one upgrade: MAX, no price, no more clicks; the sale now returns half of both prices.
			Assert.True(MenuWidget<UILabel>("MaxLabel").enabled);
			Assert.False(MenuWidget<UILabel>("UpgradeLabel").enabled);
			Assert.False(MenuWidget<BoxCollider>("UpgradeButton").enabled);
			// Half of the 30 paid for the tower plus the 20 paid for the upgrade.
			Assert.Equal("25", MenuWidget<UILabel>("SellLabel").text);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheSellButtonRefundsTheSalePriceFreesTheTileAndASecondClickDoesNothing()
		{
			BaseTowerEntity tower = PlaceTowers("t_2_0")[0];
			UICamera.Click(Tile("t_2_0").gameObject);
			float gold = Gold;
			GameObject sell = MenuWidget<Transform>("SellButton").gameObject;
			UICamera.Click(sell);
			Assert.Equal(gold + 15, Gold);
			Assert.False(Tile("t_2_0").occupied);
			Assert.DoesNotContain(tower, MapManager.Instance.placedTowers);
			Assert.Null(Menu.alteringTower);
			// The sale cleared alteringTower, so this click finds no tower and the gold stays the
			// same.
			UICamera.Click(sell);
			Assert.Equal(gold + 15, Gold);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnUpgradeDearerThanTheGoldIsDisabledDimmedAndTakesNoClickAndComesBackAsGoldCoversIt()
		{
			BaseTowerEntity tower = PlaceTowers("t_1_0", "t_2_0", "t_3_0")[1];
			// Three towers at 30 each leave 10 of the 100.
			Assert.Equal(10, Gold);
			UICamera.Click(Tile("t_2_0").gameObject);
			UILabel price = MenuWidget<UILabel>("UpgradeLabel");
			Assert.Equal("20", price.text);
			Assert.False(MenuWidget<BoxCollider>("UpgradeButton").enabled);
			// The dimmed tint of a price the player cannot pay.
			Assert.Equal(new Color(0.5f, 0.5f, 1f, 1f), price.color);
			UICamera.Click(MenuWidget<Transform>("UpgradeButton").gameObject);
			Assert.Equal(-1, tower.UpgradeLevel);
			Assert.Equal(10, Gold);

			// A real-valued Gold field of 10 added through the modifier component raises gold from
			// 10 to 20; the menu updates with no new click.
			var bonus = new ModifierField { modType = ModifierFieldTypes.Gold, modValue = 10, isApplyToDefault = false };
			bonus.valueType.type = ModifierValueTypes.isRealValue;
			GameManager.Instance.modifierComponent.ApplyModifier(new Modifier(new[] { bonus }), false);
			Assert.Equal(20, Gold); // the price exactly is enough
			Assert.True(MenuWidget<BoxCollider>("UpgradeButton").enabled);
			Assert.Equal(Color.white, price.color);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ClickingAFreeTileClosesTheMenuAndAnotherTowerMovesIt()
		{
			BaseTowerEntity[] towers = PlaceTowers("t_2_0", "t_3_0");
			UICamera.Click(Tile("t_2_0").gameObject);
			UICamera.Click(Tile("t_3_0").gameObject);
			// A click on another tower's tile moves the menu straight to it without closing it
			// first.
			Assert.Same(towers[1], Menu.alteringTower);

			UICamera.Click(Tile("t_5_0").gameObject);
			Assert.Null(Menu.alteringTower);
			// A closed menu is moved to twice the screen width, where its buttons still exist.
			Assert.Equal(Screen.width * 2, Menu.transform.position.x); // off screen
			float gold = Gold;
			// With no tower selected, neither button changes the gold or removes a tower.
			UICamera.Click(MenuWidget<Transform>("UpgradeButton").gameObject);
			UICamera.Click(MenuWidget<Transform>("SellButton").gameObject);
			Assert.Equal(gold, Gold);
			Assert.Equal(2, MapManager.Instance.placedTowers.Count);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheInfoButtonShownAtTheFirstPauseOpensTheLevelsInfoWithItsGoalsAndEnemies()
		{
			LevelSessionTests.LoadL1();
			GameObject button = GameObject.Find("InfoButton");
			// The button is hidden by a zero scale rather than by being deactivated.
			Assert.Equal(Vector3.zero, button.transform.localScale); // hidden on every state but FirstPause
			GameManager.Instance.SetState(GameStates.FirstPause);
			Assert.Equal(Vector3.one, button.transform.localScale);
			UICamera.Click(button);
			// The popup is built on the click, so a frame is run before it is looked up.
			Engine.Frame();

			SessionLevelInfoController info = GameObject.Find("GUICamera").GetComponentInChildren<SessionLevelInfoController>();
			Assert.Equal("The Old Road", info.CaptionLabel.text);
			Assert.False(button.GetComponent<UIImageCheckbox>().isChecked);
			// The level's two goals, with the session's progress (none yet of 10 kills).
			string[] goals = info.GetComponentsInChildren<AchieveItemController>().Select(a => a.title.text).ToArray();
			Assert.Equal(2, goals.Length);
			Assert.EndsWith("(0/10)", goals[1]);
			// An icon for each kind of enemy in the waves; pressing one shows its hint.
			WaveIconController[] icons = info.EnemyWaveContainer.GetComponentsInChildren<WaveIconController>();
			Assert.Equal(new[] { "creep_small", "creep_base" }, icons.Select(i => i.sprite.spriteName));
			UICamera.Press(icons[0].gameObject, true);
			Assert.True(info.hintLabel.enabled);
			Assert.Equal("Goblins are fast: build towers along the whole road.", info.hintLabel.text);
			UICamera.Press(icons[0].gameObject, false);
			Assert.False(info.hintLabel.enabled);

			// A second click while the popup is open does not create another one.
			UICamera.Click(button); // one popup at a time
			Engine.Frame();
			Assert.Single(GameObject.Find("GUICamera").GetComponentsInChildren<SessionLevelInfoController>());

			UICamera.Click(info.transform.Find("ContinueButton").gameObject);
			// Unity destroys objects at the end of a frame, so the frame must run before the popup
			// is gone.
			Engine.Frame();
			Assert.Null(GameObject.Find("GUICamera").GetComponentInChildren<SessionLevelInfoController>());
			Assert.Empty(Errors);
		}

		/// <summary>
		/// The arrows shown by the menu's hint manager (its templates sleep under an inactive holder).
		/// </summary>
		static Transform[] Arrows()
		{
			// Arrows are told apart by their BigText child; without the true argument the inactive
			// templates are not searched.
			return HintManager.Instance.GetComponentsInChildren<Transform>().Where(t => t.Find("BigText") != null).ToArray();
		}

		[Fact]
		public void AScreensHintsShowTheTintAndADottedArrowWithItsCaptionsForEachHintUntilClosed()
		{
			// Boots to the start screen, which holds the "Collection" screen's hints, instead of
			// loading a level.
			StartTests.Boot();
			HintManager hints = HintManager.Instance;
			Assert.False(hints.tint.enabled);
			hints.ShowHints("Collection");
			Assert.True(hints.tint.enabled);
			Assert.True(hints.tint.collider.enabled); // clicks behind it are blocked
			Assert.False(hints.HintIsHidden);

			Transform[] arrows = Arrows();
			Assert.Equal(2, arrows.Length);
			// In view coordinates (origin at the lower left): four dots evenly from the end to the start...
			Vector3[] dots = arrows[0].GetComponentsInChildren<UISprite>().Select(d => d.transform.localPosition).ToArray();
			// The end dot sits at z -1 in front of the others, and each next dot is 100 left and
			// 75 lower, from (500, 400) down to (200, 175).
			Assert.Equal(new[] { new Vector3(500, 400, -1), new Vector3(400, 325, 0), new Vector3(300, 250, 0), new Vector3(200, 175, 0) }, dots);
			// ...or one every 100 units, while more than a step is left.
			Assert.Equal(new[] { 400f, 300f, 200f }, arrows[1].GetComponentsInChildren<UISprite>().Select(d => d.transform.localPosition.y));
			UILabel big = arrows[1].Find("BigText").GetComponent<UILabel>();
			UILabel small = arrows[1].Find("SmallText").GetComponent<UILabel>();
			Assert.Equal(("Your deck", "It holds the cards you play."), (big.text, small.text));
			Assert.Equal((UIWidget.Pivot.TopRight, UIWidget.Pivot.TopRight, 200), (big.pivot, small.pivot, small.lineWidth));
			Assert.Equal(new Vector3(880, 60, 0), small.transform.localPosition); // under the big caption
			// The fade of the end dot is a TweenColor that is added some frames after the arrow is
			// built.
			Assert.True(Engine.RunUntil(() => arrows[0].Find("dot").GetComponent<TweenColor>() != null, 30), "the end dot did not fade in");

			hints.CloseHint();
			// The arrows are destroyed, which takes effect only after a frame.
			Engine.Frame();
			Assert.Empty(Arrows());
			Assert.False(hints.tint.enabled);
			Assert.True(hints.HintIsHidden);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnUnlockNoticeShowsItsTextsOverTheTintAndItsOkButtonClosesIt()
		{
			StartTests.Boot();
			HintManager hints = HintManager.Instance;
			hints.CreateUnlockHint("shop", "The shop is open", "Buy boosters for silver.");
			Assert.True(hints.tint.enabled);
			// Single finds the notice by its OkBtn child and throws if there is none or more than
			// one.
			Transform notice = hints.GetComponentsInChildren<Transform>().Single(t => t.Find("OkBtn") != null);
			Assert.Equal("The shop is open", notice.Find("Top_label").GetComponent<UILabel>().text);
			Assert.Equal("Buy boosters for silver.", notice.Find("Bot_label").GetComponent<UILabel>().text);

			UICamera.Click(notice.Find("OkBtn").gameObject);
			Engine.Frame();
			// Unity's overloaded equality makes a destroyed object compare equal to null.
			Assert.True(notice == null);
			Assert.False(hints.tint.enabled);
			Assert.False(hints.tint.collider.enabled);
			Assert.Empty(Errors);
		}
	}
}
