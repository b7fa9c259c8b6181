using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MapDialogsTests : EngineFixture
	{
		/// <summary>
		/// The active notice of that locale key, or null.
		/// </summary>
		static T Shown<T>(string locKey) where T : NotificationEntity
		{
			return Object.FindObjectsOfType<T>().FirstOrDefault(n => n.gameObject.activeSelf && n.setting != null && n.setting.locKey == locKey);
		}

		static TalkNotificationEntity Talk(string locKey)
		{
			return Shown<TalkNotificationEntity>(locKey);
		}

		/// <summary>
		/// Presses the talk's OK once its show has ended (before that the talk takes no dismiss).
		/// </summary>
		static void Ok(NotificationEntity talk)
		{
			Assert.True(Engine.RunUntil(() => talk.tweenCompleted, 10), "the talk's show did not end");
			talk.GetComponentsInChildren<Transform>(true).First(t => t.name == "DismissButton").gameObject.SendMessage("OnClick");
		}

		static string Label(NotificationEntity notice, string name)
		{
			return notice.GetComponentsInChildren<UILabel>(true).First(l => l.name == name).text;
		}

		static FieldTileEntity Tile(string name)
		{
			return GameObject.Find(name).GetComponent<FieldTileEntity>();
		}

		static Card DeckCard(Cards key)
		{
			return ProfileManager.Instance.Profile.GetCardsInDeck(CardCategories.Tower).First(c => c != null && c.Key == key);
		}

		static SessionDeckCardUIButton DeckButton(Cards key)
		{
			return GameObject.Find("DeckPanel").GetComponent<DeckPanelController>().DeckList.SelectMany(b => b.DeckCards).First(c => c.cardItem.Key == key);
		}

		/// <summary>
		/// Runs until the (timed) notice of that key has shown and left again.
		/// </summary>
		static void ShowsAndLeaves(string locKey)
		{
			TalkNotificationEntity talk = Talk(locKey);
			Assert.True(talk != null, locKey + " did not show");
			Assert.Same(GameObject.Find("WarningsAnchor").transform, talk.transform.parent);
			Assert.True(Engine.RunUntil(() => !talk.gameObject.activeSelf, 100), locKey + " did not leave");
		}

		[Fact]
		public void TowerActionsBringTheirDialogsOnlyForTheirCardAndAsOftenAsTheirFireCountSays()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			DeckBarTests.AddGold(500);

			// Tower_built matches its card: a Stone tower brings nothing, the first Shoot tower its
			// talk, the second none (value 0: it fires once).
			BaseTowerEntity stone = MapManager.Instance.PlaceTower(DeckCard(Cards.Stone_tower), Tile("t_0_0"));
			Assert.Null(Talk("#L1_TALK_BUILT"));
			BaseTowerEntity first = MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_1_0"));
			ShowsAndLeaves("#L1_TALK_BUILT");
			BaseTowerEntity second = MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_2_0"));
			Assert.Null(Talk("#L1_TALK_BUILT"));

			// The upgrade and the enchant (the deck card clicked, then the tower) bring theirs.
			first.CardItem.EvolLevel = 2;
			Assert.True(first.UpgradeTower());
			ShowsAndLeaves("#L1_TALK_UPGRADE");
			UICamera.Click(DeckButton(Cards.Damage_enchant).gameObject);
			UICamera.Click(Tile("t_2_0").gameObject);
			Assert.NotNull(second.shooter.appliedEnchant);
			ShowsAndLeaves("#L1_TALK_ENCHANT");

			// Tower_sell with value 1 fires on the first two sales, not on the third.
			foreach (BaseTowerEntity tower in new[] { first, second })
			{
				GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(tower));
				ShowsAndLeaves("#L1_TALK_SOLD");
			}
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(stone));
			Assert.False(Tile("t_0_0").occupied);
			Assert.Null(Talk("#L1_TALK_SOLD"));
			Assert.Empty(Errors);
		}

		[Fact]
		public void WaveDialogsFireOnTheirWaveNumberAndTwoDueAtOnceShowOneAfterTheOtherBesideTheNewCreepsIcon()
		{
			LevelSessionTests.LoadL1();
			foreach (string tile in new[] { "t_1_0", "t_2_0", "t_3_0" })
			{
				MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile(tile)); // they keep the lives, as in TowerSessionTests' win
			}
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager waves = WavesManager.Instance;
			Assert.True(Engine.RunUntil(() => Talk("#L1_TALK_BUILD") != null, 400), "the timed talk did not appear");
			Ok(Talk("#L1_TALK_BUILD"));

			// Wave 1 brings none of the wave 2 or wave 3 dialogs; its end (its creeps killed by the
			// towers) brings the Wave_killed 1 talk.
			waves.CallNextWave();
			Assert.True(Engine.RunUntil(() => Talk("#L1_TALK_WAVE1_DONE") != null, 600), "the first wave's end brought no talk");
			Assert.Null(Talk("#L1_TALK_WAVE2"));
			Assert.Null(Talk("#L1_TALK_BOSS"));

			// Its dialog's cutscene: its object at its tile, the object it names hidden; it ends
			// after its second once no talk is up, and its object goes.
			Assert.True(NotificationManager.Instance.IsCutscene);
			GameObject gate = GameObject.Find("L1_Gate(Clone)");
			Assert.Equal(GameObject.Find("t_5_1").transform.position, gate.transform.position);
			Assert.Null(GameObject.Find("t_5_2"));
			Assert.True(Engine.RunUntil(() => !NotificationManager.Instance.IsCutscene, 200), "the cutscene did not end");
			Assert.False(NotificationManager.Instance.IsDialog);
			Engine.Frame();
			Assert.True(gate == null);

			// Wave 3 (n_base_creep's first): its two dialogs' talks queue in the map's order, each
			// waiting for the one before to be closed, then the final wave's banner; its creep icon
			// (not queued) shows at once.
			waves.CallNextWave();
			Engine.Frame();
			waves.CallNextWave();
			Assert.Equal(2, waves.CurrentWaveState.waveIndex);
			// The second wave's timed warning (modal) is still up: the wave 3 talks wait for it to leave.
			TalkNotificationEntity warning = Talk("#L1_TALK_WAVE2");
			Assert.NotNull(warning);
			Assert.Null(Talk("#L1_TALK_BOSS"));
			Assert.True(Engine.RunUntil(() => Talk("#L1_TALK_BOSS") != null, 100), "the wave 3 talk did not follow the warning");
			Assert.False(warning.gameObject.activeSelf);
			TalkNotificationEntity boss = Talk("#L1_TALK_BOSS");
			Assert.Null(Talk("#L1_TALK_BOSS_INFO"));
			Assert.Null(Talk("#NOTIFY_FINAL_WAVE"));
			CreepNotificationEntity icon = Object.FindObjectsOfType<CreepNotificationEntity>().Single(n => n.gameObject.activeSelf);
			Assert.Same(GameObject.Find("CreepIconsContainer").transform, icon.transform.parent);
			Assert.Equal("n_base_creep", icon.setting.entityType);

			Ok(boss);
			Assert.False(boss.gameObject.activeSelf);
			CreepInfoNotificationEntity info = Assert.IsType<CreepInfoNotificationEntity>(Talk("#L1_TALK_BOSS_INFO"));
			Assert.Null(Talk("#NOTIFY_FINAL_WAVE"));
			// Its labels show the creep's stats (a borrowed pool creep's): its health and the gold it gives.
			GameEntitySL creep = ResourceManager.Instance.Creeps.GetEntityWithName("n_base_creep");
			Assert.Equal(Mathf.RoundToInt(creep.setting.modifier.GetValueByType(ModifierFieldTypes.Health)).ToString(), Label(info, "CreepHealthTF"));
			Assert.Equal("4", Label(info, "CreepCostTF"));
			Ok(info);
			Assert.NotNull(Talk("#NOTIFY_FINAL_WAVE"));

			// The icon's click shows the creep on the info card and pauses the game.
			Ok(icon);
			Assert.False(icon.gameObject.activeSelf);
			Assert.Equal(GameStates.Pause, GameManager.Instance.currentGameState);
			Assert.Equal(Cards.n_base_creep, NotificationManager.Instance.infoCardController.CurrentCard.Key);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AStageTalksHintsShowOnTheTileAndThePauseButtonTheGuiOneLeavesWithTheTalkTheMapOneWhenATowerIsBuilt()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);

			// The build stage (stage 1) brings its talk with its two hints.
			TalkNotificationEntity talk = Talk("#L1_TALK_STAGE");
			Assert.NotNull(talk);
			MapHintNotificationEntity tileHint = Shown<MapHintNotificationEntity>("#L1_HINT_TILE");
			GUIHintNotificationEntity pauseHint = Shown<GUIHintNotificationEntity>("#L1_HINT_PAUSE");
			Assert.IsNotType<GUIHintNotificationEntity>(tileHint);
			Assert.Equal(GameObject.Find("t_2_0").transform.position + tileHint.offset, tileHint.transform.position);
			Assert.Same(GameObject.Find("PauseButton").transform, pauseHint.transform.parent);
			Engine.Frame();
			Assert.Equal("Pause the game here", Label(pauseHint, "Text"));

			// The GUI hint (no end state of its own) leaves with its talk; the map hint stays until
			// a tower is built.
			Assert.True(Engine.RunUntil(() => !talk.gameObject.activeSelf, 100), "the stage talk did not leave");
			Assert.False(pauseHint.gameObject.activeSelf);
			Assert.True(tileHint.gameObject.activeSelf);
			MapManager.Instance.PlaceTower(DeckCard(Cards.Shoot_tower), Tile("t_0_0"));
			Assert.False(tileHint.gameObject.activeSelf);
			Assert.Empty(Errors);
		}
	}
}
