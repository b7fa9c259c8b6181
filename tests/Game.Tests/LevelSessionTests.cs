using System;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LevelSessionTests : EngineFixture
	{
		/// <summary>
		/// From the menu after the start (and what the player did before, if anything), loads the
		/// story level Level01 and runs frames until its session is ready.
		/// </summary>
		internal static LevelStatistic LoadL1(Action before = null)
		{
			StartTests.Boot();
			HintsSeen();
			before?.Invoke();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal);
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			return level;
		}

		/// <summary>
		/// The player has seen the first play's session hints, which a level shows once to a new
		/// player and holds the session paused until a key or click.
		/// </summary>
		internal static void HintsSeen()
		{
			ProfileManager.Instance.Profile.SetComleteTutorial("IsSessionHintShowed", true);
		}

		static float Lives
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue; }
		}

		[Fact]
		public void ALevelLoadedFromTheMenuPlaysOutToALossAsItsCreepsReachTheFinish()
		{
			// Level01 with 10 lives (in memory only), fewer than its 16 creeps.
			LevelStatistic level = LoadL1(() => ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal).LevelSL.health = 10);
			Assert.Equal(level.LevelSL.sceneName, Application.loadedLevelName);
			Assert.Equal(level.LevelSL.health, Lives);
			Assert.Equal(18, MapManager.Instance.map.waypoints.Count);

			GameManager.Instance.SetState(GameStates.Start);
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.True(Engine.RunUntil(() => Lives < level.LevelSL.health, 2000), "no creep reached the finish");
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Lose, 4000), "the session was not lost");
			Assert.Equal(0, Lives);
		}

		[Fact]
		public void CallNextWaveEndsTheBuildStageForGoldAndCallsTheNextWaveWhileOneSpawns()
		{
			LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager waves = WavesManager.Instance;
			Assert.Equal(StageType.Build, waves.CurrentTimerStage.type);
			float gold = Gold;

			Engine.RunUntil(() => waves.StageTime >= 5, 200);
			int bonus = waves.CallNextWave();
			Assert.InRange(bonus, 9, 10); // the 15 s build stage ended about 10 s early, 1 gold a second
			Assert.Equal(gold + bonus, Gold);
			Assert.Equal(StageType.Battle, waves.CurrentTimerStage.type);
			Assert.Null(waves.CurrentWaveState);

			Assert.True(Engine.RunUntil(() => waves.CurrentWaveState != null, 100), "the first wave did not start after its delay");
			Assert.Equal(0, waves.CurrentWaveState.waveIndex);
			Engine.Frame();
			Assert.True(waves.CallNextWave() > 0);
			Assert.Equal(1, waves.CurrentWaveState.waveIndex);
			Assert.Equal(2, waves.StageWaves.Count(w => w.isRunning));
		}

		[Fact]
		public void ASpawnedCreepHasItsSettingsStatsWithHealthTimesTheDifficultyAndThePoolReusesIt()
		{
			LoadL1();
			WavesManager.Instance.DifficultyCoef = 2;
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyCount > 0, 100), "no creep spawned");

			BaseEnemyEntity creep = WavesManager.Instance.EnemyPool.BusyObjects[0];
			Modifier stats = creep.modifierComponent.currentModifier;
			Assert.Equal("n_small_creep", creep.creepType);
			Assert.Equal(8, stats.GetFieldByType(ModifierFieldTypes.Health).modValue);
			Assert.Equal(90, stats.GetFieldByType(ModifierFieldTypes.Speed).modValue);
			Assert.Equal(-1, stats.GetFieldByType(ModifierFieldTypes.Lives).modValue);
			Assert.Equal("t_0_1", ((MoveByPathComponent)creep.moveComponent).CheckpointNodes[0].stringKey);

			// A creep that leaves the field goes back to the pool and is the one taken next for its type.
			int size = WavesManager.Instance.EnemyPool.Size;
			creep.Deactivate();
			Assert.DoesNotContain(creep, WavesManager.Instance.EnemyPool.BusyObjects);
			Assert.Same(creep, WavesManager.Instance.EnemyPool.GetFreeObject(e => e.creepType == "n_small_creep", "n_small_creep"));
			Assert.NotSame(creep, WavesManager.Instance.EnemyPool.GetFreeObject(e => e.creepType == "n_base_creep", "n_base_creep"));
			Assert.Equal(size + 1, WavesManager.Instance.EnemyPool.Size);
		}

		[Fact]
		public void L2sCreepsWalkItsRouteTileByTileToTheFinish()
		{
			StartTests.Boot();
			HintsSeen();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Boss01", GameModes.Normal);
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			var paths = MapManager.Instance.PathManager;
			Assert.Equal("t_1_1 t_2_1 t_3_1 t_4_1 t_5_1", string.Join(" ", paths.ShortestPath(paths.GetPathNodeByKey("t_0_1"), paths.GetPathNodeByKey("t_5_1")).Select(n => n.stringKey)));

			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyCount > 0, 100), "no creep spawned");
			BaseEnemyEntity creep = WavesManager.Instance.EnemyPool.BusyObjects[0];
			// Past the route's middle (175 of its 350) with every life left, then at the finish.
			Assert.True(Engine.RunUntil(() => creep.transform.position.x > 175, 200), "the creep did not walk the route");
			Assert.Equal(level.LevelSL.health, Lives);
			Assert.True(Engine.RunUntil(() => Lives < level.LevelSL.health, 200), "the creep did not reach the finish");
		}

		/// <summary>
		/// A field of tiles 70 apart: rows of the given types, row r at z = 70 r. The game's maps
		/// (Level01, Boss01) have fixed paths with no pathable build tiles, so no map the start lays out takes
		/// a route around a tower or locks a tile: the route rules are checked on tiles of their own.
		/// </summary>
		static GraphPathFinder2<MapWaypointEntity> Field(params TileTypes[][] rows)
		{
			var graph = new Graph<MapWaypointEntity>();
			for (int r = 0; r < rows.Length; r++)
				for (int c = 0; c < rows[r].Length; c++)
				{
					TileTypes type = rows[r][c];
					MapWaypointEntity tile = SceneObject<MapWaypointEntity>("t_" + c + "_" + r, t => t.tileType = type);
					tile.transform.position = new Vector3(70 * c, 0, 70 * r);
					graph.AddNode(tile);
				}
			graph.GenerateEdges(80);
			var paths = new GraphPathFinder2<MapWaypointEntity>(graph.Nodes);
			paths.InitWays(new[] { new WaySL { index = 0, OrderedPaths = new[] { new PathSL("t_0_0", "t_3_0") } } });
			return paths;
		}

		static string Route(GraphPathFinder2<MapWaypointEntity> paths)
		{
			return string.Join(" ", paths.ShortestPath(paths.GetPathNodeByKey("t_0_0"), paths.GetPathNodeByKey("t_3_0")).Select(n => n.stringKey));
		}

		[Fact]
		public void TheRouteIsTheShortestOverPathTilesGoesAroundTakenOnesAndLocksTilesThatWouldCutIt()
		{
			const TileTypes S = TileTypes.Start, P = TileTypes.Build_Pathable, F = TileTypes.Finish, B = TileTypes.Build;
			GraphPathFinder2<MapWaypointEntity> paths = Field(new[] { S, P, P, F }, new[] { P, P, P, B });

			Assert.Equal("t_1_0 t_2_0 t_3_0", Route(paths));
			Assert.Equal("t_1_0", paths.GetVectorNode(paths.GetPathNodeByKey("t_0_0"), paths.GetPathNodeByKey("t_3_0")).NextVector.Node.stringKey);
			paths.UpdateLockedNodes();
			Assert.True(paths.GetPathNodeByKey("t_2_0").isLockPath); // the finish's only way in
			Assert.False(paths.GetPathNodeByKey("t_1_1").isLockPath);

			// A tower on t_1_0 sends the route through the second row, and building there would cut it.
			paths.GetPathNodeByKey("t_1_0").Value.occupied = true;
			paths.UpdateAllPaths();
			Assert.Equal("t_0_1 t_1_1 t_2_1 t_2_0 t_3_0", Route(paths));
			paths.UpdateLockedNodes();
			Assert.True(paths.GetPathNodeByKey("t_1_1").isLockPath);
		}

		[Fact]
		public void ModifiersAddRealValuesAndPercentsMultiplyReplaceClampAndRoundGoldDown()
		{
			Modifier stats = new Modifier(new[] { Field(ModifierFieldTypes.Health, 10), Field(ModifierFieldTypes.Gold, 10), Field(ModifierFieldTypes.Speed, 50) });

			Modifier sum = stats.DeepCopy() + new Modifier(new[] { Field(ModifierFieldTypes.Health, 5), Field(ModifierFieldTypes.Gold, 2.7f), Field(ModifierFieldTypes.Speed, 20, ModifierValueTypes.isPercent) });
			Assert.Equal(15, sum.GetFieldByType(ModifierFieldTypes.Health).modValue);
			Assert.Equal(12, sum.GetFieldByType(ModifierFieldTypes.Gold).modValue);
			Assert.Equal(60, sum.GetFieldByType(ModifierFieldTypes.Speed).modValue);

			ModifierField times = Field(ModifierFieldTypes.Health, 3);
			times.applyType = ModifierApplyTypes.Multiplicative;
			ModifierField replace = Field(ModifierFieldTypes.Speed, 7);
			replace.applyType = ModifierApplyTypes.Replacive;
			Modifier changed = stats.DeepCopy() + new Modifier(new[] { times, replace });
			Assert.Equal(30, changed.GetFieldByType(ModifierFieldTypes.Health).modValue);
			Assert.Equal(7, changed.GetFieldByType(ModifierFieldTypes.Speed).modValue);

			// Saved defaults bound a field from 0 to its default: a creep is not healed past its full health.
			Modifier health = new Modifier(new[] { Field(ModifierFieldTypes.Health, 10) });
			health.SaveToDefault();
			Modifier clamped = health.DeepCopy() + new Modifier(new[] { Field(ModifierFieldTypes.Health, 5) });
			Assert.Equal(10, clamped.GetFieldByType(ModifierFieldTypes.Health).modValue);
			Assert.False(clamped.isApplied);
			Modifier hit = health.DeepCopy() + new Modifier(new[] { Field(ModifierFieldTypes.Health, -3) });
			Assert.Equal(7, hit.GetFieldByType(ModifierFieldTypes.Health).modValue);
			Assert.True(hit.isApplied);
			Assert.Equal(10, (hit - new Modifier(new[] { Field(ModifierFieldTypes.Health, -3) })).GetFieldByType(ModifierFieldTypes.Health).modValue);
		}

		static ModifierField Field(ModifierFieldTypes type, float value, ModifierValueTypes valueType = ModifierValueTypes.isRealValue)
		{
			var field = new ModifierField { modType = type, modValue = value };
			field.valueType.type = valueType;
			return field;
		}

		static float Gold
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue; }
		}
	}
}
