/*
 * Tests how the menu scene starts and what it draws: which main-menu panel opens first, depending
 * on the panel state the game saved; whether the secondary menu stays empty or opens a saved panel
 * over the map; the title's text and the layout of its decorations; the drawn cursor's sprite in
 * the HUD and in the menu; and a talk frame sized to its text. The two menu properties look the
 * scene objects up by name on every read. MenuReloaded must follow any step that leaves for the
 * menu, before a test reads its panels. It waits for the load event and then for the first panel
 * switch to finish.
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
	/// <summary>
	/// The menu scene's root: the first panel picked from the panel the game saved, the title
	/// naming the current panel, and the drawn mouse cursor (in the menu and the HUD).
	/// </summary>
	public class MenuInitTests : EngineFixture
	{
		/// <summary>
		/// Found again on every read, so after the menu scene reloads it returns the new scene's
		/// manager, not one from before the reload.
		/// </summary>
		static UIPanelManager MainMenu { get { return GameObject.Find("01_MainMenu").GetComponent<UIPanelManager>(); } }

		static UIPanelManager SecondaryMenu { get { return GameObject.Find("SecondaryMenu").GetComponent<UIPanelManager>(); } }

		/// <summary>
		/// Gives null when no panel is shown, so an assert can compare the result either with a
		/// panel name or with null.
		/// </summary>
		static string Current(UIPanelManager menu)
		{
			return menu.CurrentPanel != null ? menu.CurrentPanel.name : null;
		}

		/// <summary>Runs frames until the menu has loaded again and its first switch is over.</summary>
		static void MenuReloaded()
		{
			// The event handler and the wait condition share this one-slot array. The handler sets
			// the slot and the condition polls it each frame.
			bool[] flag = { false };
			LevelManager.Instance.MenuLoaded += (s, e) => flag[0] = true;
			Assert.True(Engine.RunUntil(() => flag[0], 500), "the menu did not load");
			// Loading alone is not enough: the panel is read only once a current panel exists and
			// Changing is false, which means its opening switch is over.
			Assert.True(Engine.RunUntil(() => MainMenu.CurrentPanel != null && !MainMenu.Changing, 100), "the menu did not open a panel");
		}

		[Fact]
		public void TheMenuOpensOnThePlayMenuAndAfterALostLevelOnTheMapThePlaySaved()
		{
			LevelSessionTests.LoadL1();
			// A freshly loaded level starts with no saved panel, so the value set next is the only
			// one in play.
			Assert.Equal(string.Empty, LevelManager.Instance.SavePanelState);
			// As the level info's Play saves it before loading the level.
			LevelManager.Instance.SavePanelState = "LevelSelectPanel";
			HudLoss();
			// The search includes inactive children, and the button gets OnClick by message, as a
			// click would deliver it.
			GameObject.Find("HUD").GetComponentsInChildren<Transform>(true).First(t => t.name == "ContinueButton").gameObject.SendMessage("OnClick");
			MenuReloaded();

			// The saved "LevelSelectPanel" makes the menu open on the map rather than on the play
			// menu.
			Assert.Equal("LevelSelectPanel", Current(MainMenu));
			// A few frames give any secondary panel time to start opening; none does.
			Engine.Frames(5);
			Assert.Null(SecondaryMenu.CurrentPanel);
			// The defeat's sound is absent art the HUD has no placeholder for.
			Assert.Empty(Errors);
		}

		/// <summary>
		/// The level started from the HUD's start panel, then every life lost: the defeat panel.
		/// </summary>
		static void HudLoss()
		{
			UIPanelManager hud = GameObject.Find("HUD").GetComponent<UIPanelManager>();
			// The HUD's first panel must be shown and settled before its start handler is sent.
			Assert.True(Engine.RunUntil(() => hud.CurrentPanel != null && !hud.Changing, 60));
			hud.SendMessage("StartGameButtonHandler");
			Assert.True(Engine.RunUntil(() => hud.CurrentPanel.name == "PANEL_InPlay" && !hud.Changing, 60));
			// The Lives modifier takes away the level's whole health as a real value. For example,
			// a health of 20 gives a modValue of -20, which leaves no lives.
			var loss = new ModifierField { modType = ModifierFieldTypes.Lives, modValue = -LevelManager.Instance.CurrentLevel.LevelSL.health, isApplyToDefault = false };
			loss.valueType.type = ModifierValueTypes.isRealValue;
			GameManager.Instance.modifierComponent.ApplyModifier(new Modifier(new[] { loss }), true);
			// Up to 200 frames are allowed for the loss to reach the defeat panel.
			Assert.True(Engine.RunUntil(() => hud.CurrentPanel.name == "PANEL_Defeat" && !hud.Changing, 200), "the defeat panel was not shown");
		}

		[Fact]
		public void TheStartOpensThePlayMenuWithTheSecondaryMenuEmpty()
		{
			MenuScreens2Tests.Boot();
			Assert.True(Engine.RunUntil(() => MainMenu.CurrentPanel != null && !MainMenu.Changing, 100));

			// With nothing saved, the first panel is the play menu.
			Assert.Equal("PlayMenuPanel", Current(MainMenu));
			Assert.Null(SecondaryMenu.CurrentPanel);
		}

		[Fact]
		public void ASavedSecondaryPanelOpensOverTheMapOnceTheMapIsShown()
		{
			// This boot does not wait for the load screen, so the saved state is set before the
			// return to the menu.
			StartTests.Boot();
			// As the level info's story button saves it before its comics.
			LevelManager.Instance.SavePanelState = "LevelInfoPanel";
			LevelManager.Instance.BackToMenu();
			MenuReloaded();

			// A secondary panel that was saved still puts the main menu on the map first. The
			// level info then opens in the secondary menu, checked by the next wait.
			Assert.Equal("LevelSelectPanel", Current(MainMenu));
			Assert.True(Engine.RunUntil(() => Current(SecondaryMenu) == "LevelInfoPanel" && !SecondaryMenu.Changing, 100), "the level info did not open");
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheTitleNamesTheCurrentPanelWithItsDecorationsAroundTheText()
		{
			MenuScreens2Tests.Boot();
			Transform title = GameObject.Find("01_MainMenu").transform.FindChild("Title");
			UILabel label = title.FindChild("Label").GetComponent<UILabel>();
			// The title is read only after it names the first panel, which can take frames after
			// boot.
			Assert.True(Engine.RunUntil(() => label.text == "Main menu", 100), "the title did not name the play menu");

			MenuScreens2Tests.Go(MainMenu, "CreditsPanel");

			Assert.Equal("Credits", label.text);
			// The decorations sit 180 on each side of the text's rounded half width. For example,
			// a printed width of 120 gives a half of 60, so LeftDecor sits at -240 and RightDecor
			// at 240.
			float half = Mathf.Round(TextUtils.GetPrintedWidth(label) / 2);
			Assert.True(half > 0);
			Assert.Equal(-half - 180, title.FindChild("LeftDecor").localPosition.x);
			Assert.Equal(half + 180, title.FindChild("RightDecor").localPosition.x);
			Assert.True(title.GetComponent<TitleController>().isArrange);
		}

		[Fact]
		public void TheHudCursorIsAHandOverDeckCardsAGrabWhilePressedAnArrowOverButtonsAndTheSystemsOffScreen()
		{
			LevelSessionTests.LoadL1();
			// A point over no widget, where the UI camera's ray leaves the hovered object as pointed.
			Input.mousePosition = new Vector3(Screen.width * 0.75f, Screen.height * 0.75f, 0f);
			Engine.Frames(2);
			Assert.Equal(MouseCursorController.CURSOR_ARROW, UICursor.currentSprite);
			// While the drawn cursor shows a sprite, the system cursor stays hidden.
			Assert.False(Screen.showCursor);

			GameObject hud = GameObject.Find("HUD");
			UICamera.Hover(hud.GetComponentInChildren<SessionDeckCardUIButton>().gameObject, true);
			Engine.Frame();
			Assert.Equal(MouseCursorController.CURSOR_HAND, UICursor.currentSprite);
			// Holding the button down turns the hand into the grab sprite. The button is released
			// afterwards so the later checks are not made while pressed.
			Input.Simulate(KeyCode.Mouse0, true);
			Engine.Frame();
			Assert.Equal(MouseCursorController.CURSOR_HAND_GRAB, UICursor.currentSprite);
			Input.Simulate(KeyCode.Mouse0, false);

			// CallWaveButton is looked up among inactive children as well.
			UICamera.Hover(hud.GetComponentsInChildren<Transform>(true).First(t => t.name == "CallWaveButton").gameObject, true);
			Engine.Frame();
			Assert.Equal(MouseCursorController.CURSOR_ARROW_OVER, UICursor.currentSprite);

			// At the origin, the test expects no drawn sprite and the system cursor shown again.
			Input.mousePosition = Vector3.zero;
			Engine.Frame();
			Assert.Equal(MouseCursorController.NO_CURSOR, UICursor.currentSprite);
			Assert.True(Screen.showCursor);
		}

		[Fact]
		public void TheMenuHasItsOwnCursor()
		{
			StartTests.Boot();
			Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
			// Clearing the hovered object makes the cursor depend only on the pointer position.
			UICamera.hoveredObject = null;
			Engine.Frames(2);

			Assert.Equal(MouseCursorController.CURSOR_ARROW, UICursor.currentSprite);
			Assert.False(Screen.showCursor);
			Assert.NotNull(GameObject.Find("MouseCursor"));
		}

		[Fact]
		public void ATalksFrameFitsItsTextOnceItsShowEnds()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			// 500 gold is added so the tower placed below can be paid for.
			var gold = new ModifierField { modType = ModifierFieldTypes.Gold, modValue = 500, isApplyToDefault = false };
			gold.valueType.type = ModifierValueTypes.isRealValue;
			GameManager.Instance.modifierComponent.ApplyModifier(new Modifier(new[] { gold }), false);
			// Deck slots can be null, so the search skips them.
			Card shoot = ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Tower).First(c => c != null && c.Key == Cards.Shoot_tower);
			MapManager.Instance.PlaceTower(shoot, Object.FindObjectsOfType<FieldTileEntity>().First(t => t.name == "t_1_0"));
			TalkNotificationEntity talk = null;
			// The condition stores the entity it finds in talk. The wait goes on until that talk's
			// show tween has completed.
			Assert.True(Engine.RunUntil(() => (talk = Object.FindObjectsOfType<TalkNotificationEntity>().FirstOrDefault(n => n.gameObject.activeSelf && n.setting != null && n.setting.locKey == "#L1_TALK_BUILT")) != null && talk.tweenCompleted, 100), "the talk was not shown");

			HelperController frame = talk.viewController;
			Assert.True(frame.tweenComplete);
			Vector2 text = TextUtils.GetMultilineTextFieldRect(frame.label, frame.labelW);
			Assert.True(text.x > 0);
			// The frame's scale is the text's size plus padding, and the OK button sits at half
			// the frame's width, 17 above its bottom edge. For example, text of 200x60 gives a
			// scale of (290, 200, 1) and a button at (145, -183, 0).
			Assert.Equal(new Vector3(text.x + 90, text.y + 140, 1), frame.field.transform.localScale);
			Assert.Equal(new Vector3(frame.field.transform.localScale.x / 2, -frame.field.transform.localScale.y + 17, 0), frame.okButton.transform.localPosition);
		}
	}
}
