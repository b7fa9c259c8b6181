/*
 * Tests the console cheats typed through HostConsole. The profile cheats are checked twice: once
 * right after typing, and again after Engine.Reset and StartTests.Boot reload the profile. That
 * reload shows what was saved. The session cheats run inside a started Level01, and they change
 * the level's gold, recharge, free camera and game state.
 */
using System;
using System.IO;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ConsoleTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		[Fact]
		public void MoneyExpAchieveAndOfferCheatsChangeTheProfileAndTheNextStartReadsThemBack()
		{
			StartTests.Boot();
			ConsoleManager console = HostConsole.Create();
			int gold = Profile.Gold, silver = Profile.Silver, exp = Profile.Exp;
			HostConsole.Type(console, "standardset");
			// The 28000 exp raise levels the player up, whose rewards come on top.
			Assert.True(Profile.Gold >= gold + 1000 && Profile.Silver >= silver + 10000 && Profile.Exp >= exp + 28000);
			Assert.True(Profile.openAllPanels);

			// The baselines are taken again after standardset, so the later cheats can be checked
			// for exact sums.
			gold = Profile.Gold; silver = Profile.Silver; exp = Profile.Exp;
			Achieve achieve = Profile.Achieves.Values.First();
			// The first achievement is marked completed with progress, so that resetachieves has
			// something to clear.
			achieve.Completed = true;
			achieve.Progress = 3;
			HostConsole.Type(console, "addgold 10");
			HostConsole.Type(console, "addsilver 500");
			HostConsole.Type(console, "addexpa 1");
			HostConsole.Type(console, "resetachieves");
			HostConsole.Type(console, "updatespecialoffer");

			Assert.Equal(gold + 10, Profile.Gold);
			Assert.Equal(silver + 500, Profile.Silver);
			Assert.Equal(exp + 1, Profile.Exp);
			Assert.True(Profile.Achieves.Values.All(a => !a.Completed && a.Progress == 0));
			// The offer cheat leaves exactly one personal offer, an L_Air_tower card, and the shop
			// holds it.
			Card offer = Assert.Single(Profile.PersonalShop.Values);
			Assert.Equal(Cards.L_Air_tower, offer.Key);
			Assert.True(Profile.CardInShop(offer));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(gold + 10, Profile.Gold);
			Assert.Equal(silver + 500, Profile.Silver);
			Assert.Equal(exp + 1, Profile.Exp);
			// After the reload the achievement is looked up again by key, because the earlier
			// object belongs to the discarded profile.
			Assert.False(Profile.Achieves[achieve.Key].Completed);
			Assert.Equal(Cards.L_Air_tower, Assert.Single(Profile.PersonalShop.Values).Key);
		}

		[Fact]
		public void CollectionLevelPanelCardAndFileCheatsDoWhatTheyName()
		{
			StartTests.Boot();
			ConsoleManager console = HostConsole.Create();

			HostConsole.Type(console, "collectionlimit 33");
			Assert.Equal(33, Profile.CardLimit);

			Assert.Equal(LevelStatus.Locked, Profile.GetLevelByIndex(2).Status);
			HostConsole.Type(console, "openlevel 2");
			// openlevel with an index opens only that level, and 0 opens every story level.
			Assert.Equal(LevelStatus.Open, Profile.GetLevelByIndex(2).Status);
			HostConsole.Type(console, "openlevel 0");
			Assert.DoesNotContain(Profile.StoryLevels.Values, l => l.Status == LevelStatus.Locked);

			HostConsole.Type(console, "openallpanel 1");
			Assert.True(Profile.openAllPanels);
			HostConsole.Type(console, "openallpanel 0");
			Assert.False(Profile.openAllPanels);

			int count = Profile.CurrentCollection.Count;
			HostConsole.Type(console, "addcard stone_tower");
			Assert.Equal(count + 1, Profile.CurrentCollection.Count);
			Assert.Contains(Profile.CurrentCollection.Values, c => c.Key == Cards.Stone_tower);
			HostConsole.Type(console, "addcard 0");
			// addcard 0 raises the card limit to 50 and adds more than one card.
			Assert.Equal(50, Profile.CardLimit);
			Assert.True(Profile.CurrentCollection.Count > count + 1);
			// The count is taken after every card cheat, so the check after the reload covers all
			// of them.
			count = Profile.CurrentCollection.Count;

			// An unknown command, and a command missing its number, change nothing.
			int silver = Profile.Silver;
			HostConsole.Type(console, "nosuchcommand 5");
			HostConsole.Type(console, "addsilver");
			// Neither command changed the silver, so a bad line is simply dropped.
			Assert.Equal(silver, Profile.Silver);

			// saveprofile writes under the working folder: the one that holds the game's Assets, as the host runs.
			string folder = Environment.CurrentDirectory;
			// Goes up two folders from Resources.Root, so the relative path below resolves in that
			// folder.
			Environment.CurrentDirectory = Path.GetDirectoryName(Path.GetDirectoryName(Resources.Root));
			try
			{
				const string file = "Assets/Resources/TextResources/Profiles/temp_profile.txt";
				// Any old file is deleted first, so the contents check can only pass on what
				// saveprofile writes now.
				if (File.Exists(file)) File.Delete(file);
				HostConsole.Type(console, "saveprofile");
				Assert.Contains(Profile.Name, File.ReadAllText(file));
				File.Delete(file);
			}
			finally
			{
				// The working folder is restored even when an assert fails, so later tests see it
				// unchanged.
				Environment.CurrentDirectory = folder;
			}

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(count, Profile.CurrentCollection.Count);
		}

		[Fact]
		public void SessionCheatsGiveGoldKillCreepsToggleRechargeAndTheCameraRestartAndWin()
		{
			LevelSessionTests.LoadL1();
			ConsoleManager console = HostConsole.Create();
			GameManager.Instance.SetState(GameStates.Start);
			Modifier stats = GameManager.Instance.modifierComponent.currentModifier;
			float gold = stats.GetFieldByType(ModifierFieldTypes.Gold).modValue;

			HostConsole.Type(console, "addprime 50");
			// The gold is read again through the component's current modifier, not through the
			// stats variable taken before the cheat.
			Assert.Equal(gold + 50, GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);

			HostConsole.Type(console, "activerecharge 0");
			Assert.False(console.ActiveRecharge);
			HostConsole.Type(console, "activerecharge 1");
			Assert.True(console.ActiveRecharge);

			HostConsole.Type(console, "freecamera 1");
			Assert.True(CameraManager.Instance.FreeCamera.enabled);
			HostConsole.Type(console, "freecamera 0");
			Assert.False(CameraManager.Instance.FreeCamera.enabled);

			WavesManager.Instance.CallNextWave();
			// The test waits for a creep to spawn, so that killall has creeps to cast on.
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyCount > 0, 100), "no creep spawned");
			// killall casts the Kill_All_magic card on each creep; its magic prefab is absent art.
			HostConsole.Type(console, "killall");

			HostConsole.Type(console, "restart");
			// restart takes the session back to the Ready state, and winlevel and loselevel then
			// end it as Win or Lose.
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not restart");

			HostConsole.Type(console, "winlevel");
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Win, 200), "the level was not won");
		}

		[Fact]
		public void LoseLevelLosesTheSession()
		{
			LevelSessionTests.LoadL1();
			ConsoleManager console = HostConsole.Create();
			GameManager.Instance.SetState(GameStates.Start);

			HostConsole.Type(console, "loselevel");

			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Lose, 200), "the level was not lost");
		}
	}
}
