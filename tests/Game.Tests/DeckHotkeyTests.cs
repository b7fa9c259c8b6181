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
	public class DeckHotkeyTests : EngineFixture
	{
		static SessionDeckCardUIButton Card(Cards key)
		{
			return GameObject.Find("DeckPanel").GetComponent<DeckPanelController>().DeckList.SelectMany(b => b.DeckCards).First(c => c.cardItem.Key == key);
		}

		static GamePlayStates PlayState
		{
			get { return GameManager.Instance.currentPlayState; }
		}

		/// <summary>
		/// Level01 started, once the bar takes input (after its activation delay).
		/// </summary>
		static void Play()
		{
			GameManager.Instance.SetState(GameStates.Start);
			DeckPanelController panel = GameObject.Find("DeckPanel").GetComponent<DeckPanelController>();
			Assert.True(Engine.RunUntil(() => panel.DeckList.All(b => b.Interactive), 40), "the bar took no input");
		}

		/// <summary>
		/// The key pressed for the frame that follows, then let go once its going down is past.
		/// </summary>
		static void Press(KeyCode key)
		{
			Input.Simulate(key, true);
			Engine.Frames(2);
			Input.Simulate(key, false);
		}

		[Fact]
		public void TheOneKeyChoosesTheFirstTowerCardToBuildAndAgainDropsIt()
		{
			LevelSessionTests.LoadL1();
			Play();

			Press(KeyCode.Alpha1);
			Assert.Equal(GamePlayStates.BuildingTower, PlayState);
			Assert.Equal(StateEnum.Selected, Card(Cards.Shoot_tower).currentState);
			MapWaypointEntity tile = GameObject.Find("t_2_0").GetComponent<MapWaypointEntity>();
			UICamera.Click(tile.gameObject);
			Assert.Equal(Cards.Shoot_tower, Assert.IsType<BaseTowerEntity>(tile.occupiedBy).towerType);

			Press(KeyCode.Alpha1);
			Assert.Equal(GamePlayStates.BuildingTower, PlayState); // the hotkey works after a click on the map
			Press(KeyCode.Alpha1);
			Assert.Equal(GamePlayStates.None, PlayState);
			Assert.Equal(StateEnum.Deselected, Card(Cards.Shoot_tower).currentState);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheQKeyChoosesTheFirstSpellCardToCast()
		{
			LevelSessionTests.LoadL1();
			Play();

			Cards? chosen = null;
			GameManager.Instance.onPlayStateChanged += (state, e) => chosen = (e as EntitySelectedEventArgs)?.selectedItem?.Key;

			Press(KeyCode.Q);

			Assert.Equal(GamePlayStates.ApplyingMagic, PlayState);
			Assert.Equal(Cards.AOE_magic, chosen);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AHotkeyIsIgnoredWhileTheConsoleIsOpenOrTheMouseHeldAndByACoolingOrDisabledCard()
		{
			// The console is in the scene before the level, as the cards look for it as they start.
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			ConsoleManager console = HostConsole.Create();
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal));
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			Play();

			console.Show();
			Assert.True(console.isActive);
			Press(KeyCode.Alpha1);
			Assert.Equal(GamePlayStates.None, PlayState);
			console.Show();

			Input.Simulate(KeyCode.Mouse0, true);
			try
			{
				Press(KeyCode.Alpha1);
			}
			finally
			{
				Input.Simulate(KeyCode.Mouse0, false);
			}
			Assert.Equal(GamePlayStates.None, PlayState);

			// The spell (Q) cast at a creep cools down and takes no key until it has.
			BaseEnemyEntity creep = DeckBarTests.Creeps()[0];
			Press(KeyCode.Q);
			Assert.Equal(GamePlayStates.ApplyingMagic, PlayState);
			UICamera.Click(creep.gameObject);
			Assert.Equal(StateEnum.Cooldown, Card(Cards.AOE_magic).currentState);
			Press(KeyCode.Q);
			Assert.NotEqual(GamePlayStates.ApplyingMagic, PlayState);
			Assert.Equal(StateEnum.Cooldown, Card(Cards.AOE_magic).currentState);

			// 42 gold: the stone tower (45) is disabled, its key 2 does nothing; the 1 still works.
			DeckBarTests.AddGold(42 - GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
			Assert.Equal(StateEnum.Disabled, Card(Cards.Stone_tower).currentState);
			Press(KeyCode.Alpha2);
			Assert.NotEqual(GamePlayStates.BuildingTower, PlayState);
			Assert.Equal(StateEnum.Disabled, Card(Cards.Stone_tower).currentState);
			Press(KeyCode.Alpha1);
			Assert.Equal(GamePlayStates.BuildingTower, PlayState);
			Assert.Empty(Errors);
		}
	}
}
