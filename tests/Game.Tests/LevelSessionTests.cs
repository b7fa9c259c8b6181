using System;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LevelSessionTests : EngineFixture
	{
		/// <summary>
		/// From the menu after the start, loads the story level L1 and runs frames until its
		/// session is ready.
		/// </summary>
		internal static LevelStatistic LoadL1()
		{
			StartTests.Boot();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("L1", GameModes.Normal);
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			return level;
		}

		static float Lives
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue; }
		}

		[Fact]
		public void ALevelLoadedFromTheMenuPlaysOutToALossAsItsCreepsReachTheFinish()
		{
			LevelStatistic level = LoadL1();
			Assert.Equal(level.LevelSL.sceneName, Application.loadedLevelName);
			Assert.Equal(level.LevelSL.health, Lives);
			Assert.Equal(18, MapManager.Instance.map.waypoints.Count);

			GameManager.Instance.SetState(GameStates.Start);
			Assert.Equal(GameStates.Play, GameManager.Instance.currentGameState);
			Assert.True(Engine.RunUntil(() => Lives < level.LevelSL.health, 2000), "no creep reached the finish");
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Lose, 4000), "the session was not lost");
			Assert.Equal(0, Lives);
		}
	}
}
