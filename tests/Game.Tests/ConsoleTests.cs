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
		/// <summary>
		/// The cheat console as host/Program.cs makes it: the object named "Console", its input, the
		/// popup of commands, the button that sends Enter, the close image.
		/// </summary>
		internal static ConsoleManager CreateConsole()
		{
			var go = new GameObject("Console");
			UnityEngine.Object.DontDestroyOnLoad(go);
			go.SetActive(false);
			ConsoleManager console = go.AddComponent<ConsoleManager>();
			Child(go, "Input").AddComponent<UIInput>();
			console.popupList = Child(go, "Cheats").AddComponent<UIPopupList>();
			console.doButton = Child(go, "DoButton").AddComponent<UIButtonMessage>();
			console.doButton.target = go;
			console.doButton.functionName = "Enter";
			console.closeImage = Child(go, "CloseImage").AddComponent<UISprite>();
			go.SetActive(true);
			Engine.Frame();
			return console;
		}

		static GameObject Child(GameObject parent, string name)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			return go;
		}

		/// <summary>
		/// As the host: opens the console if closed, types the line and presses its button.
		/// </summary>
		internal static void Type(ConsoleManager console, string line)
		{
			if (!console.isActive) console.Show();
			console.GetComponentInChildren<UIInput>().text = line;
			UICamera.Click(console.doButton.gameObject);
		}

		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		[Fact]
		public void MoneyExpAchieveAndOfferCheatsChangeTheProfileAndTheNextStartReadsThemBack()
		{
			StartTests.Boot();
			ConsoleManager console = CreateConsole();
			int gold = Profile.Gold, silver = Profile.Silver, exp = Profile.Exp;
			Type(console, "standardset");
			// The 28000 exp raise levels the player up, whose rewards come on top.
			Assert.True(Profile.Gold >= gold + 1000 && Profile.Silver >= silver + 10000 && Profile.Exp >= exp + 28000);
			Assert.True(Profile.openAllPanels);

			gold = Profile.Gold; silver = Profile.Silver; exp = Profile.Exp;
			Achieve achieve = Profile.Achieves.Values.First();
			achieve.Completed = true;
			achieve.Progress = 3;
			Type(console, "addgold 10");
			Type(console, "addsilver 500");
			Type(console, "addexpa 1");
			Type(console, "resetachieves");
			Type(console, "updatespecialoffer");

			Assert.Equal(gold + 10, Profile.Gold);
			Assert.Equal(silver + 500, Profile.Silver);
			Assert.Equal(exp + 1, Profile.Exp);
			Assert.True(Profile.Achieves.Values.All(a => !a.Completed && a.Progress == 0));
			Card offer = Assert.Single(Profile.PersonalShop.Values);
			Assert.Equal(Cards.L_Air_tower, offer.Key);
			Assert.True(Profile.CardInShop(offer));

			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(gold + 10, Profile.Gold);
			Assert.Equal(silver + 500, Profile.Silver);
			Assert.Equal(exp + 1, Profile.Exp);
			Assert.False(Profile.Achieves[achieve.Key].Completed);
			Assert.Equal(Cards.L_Air_tower, Assert.Single(Profile.PersonalShop.Values).Key);
		}

		[Fact]
		public void CollectionLevelPanelCardAndFileCheatsDoWhatTheyName()
		{
			StartTests.Boot();
			ConsoleManager console = CreateConsole();

			Type(console, "collectionlimit 33");
			Assert.Equal(33, Profile.CardLimit);

			Assert.Equal(LevelStatus.Locked, Profile.GetLevelByIndex(2).Status);
			Type(console, "openlevel 2");
			Assert.Equal(LevelStatus.Open, Profile.GetLevelByIndex(2).Status);
			Type(console, "openlevel 0");
			Assert.DoesNotContain(Profile.StoryLevels.Values, l => l.Status == LevelStatus.Locked);

			Type(console, "openallpanel 1");
			Assert.True(Profile.openAllPanels);
			Type(console, "openallpanel 0");
			Assert.False(Profile.openAllPanels);

			int count = Profile.CurrentCollection.Count;
			Type(console, "addcard stone_tower");
			Assert.Equal(count + 1, Profile.CurrentCollection.Count);
			Assert.Contains(Profile.CurrentCollection.Values, c => c.Key == Cards.Stone_tower);
			Type(console, "addcard 0");
			Assert.Equal(50, Profile.CardLimit);
			Assert.True(Profile.CurrentCollection.Count > count + 1);
			count = Profile.CurrentCollection.Count;

			// An unknown command, and a command missing its number, change nothing.
			int silver = Profile.Silver;
			Type(console, "nosuchcommand 5");
			Type(console, "addsilver");
			Assert.Equal(silver, Profile.Silver);

			// saveprofile writes under the working folder: the one that holds the game's Assets, as the host runs.
			string folder = Environment.CurrentDirectory;
			Environment.CurrentDirectory = Path.GetDirectoryName(Path.GetDirectoryName(Resources.Root));
			try
			{
				const string file = "Assets/Resources/TextResources/Profiles/temp_profile.txt";
				if (File.Exists(file)) File.Delete(file);
				Type(console, "saveprofile");
				Assert.Contains(Profile.Name, File.ReadAllText(file));
				File.Delete(file);
			}
			finally
			{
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
			ConsoleManager console = CreateConsole();
			GameManager.Instance.SetState(GameStates.Start);
			Modifier stats = GameManager.Instance.modifierComponent.currentModifier;
			float gold = stats.GetFieldByType(ModifierFieldTypes.Gold).modValue;

			Type(console, "addprime 50");
			Assert.Equal(gold + 50, GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);

			Type(console, "activerecharge 0");
			Assert.False(console.ActiveRecharge);
			Type(console, "activerecharge 1");
			Assert.True(console.ActiveRecharge);

			Type(console, "freecamera 1");
			Assert.True(CameraManager.Instance.FreeCamera.enabled);
			Type(console, "freecamera 0");
			Assert.False(CameraManager.Instance.FreeCamera.enabled);

			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => WavesManager.Instance.EnemyPool.BusyCount > 0, 100), "no creep spawned");
			// killall casts the Kill_All_magic card on each creep; its magic prefab is absent art.
			Type(console, "killall");

			Type(console, "restart");
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not restart");

			Type(console, "winlevel");
			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Win, 200), "the level was not won");
		}

		[Fact]
		public void LoseLevelLosesTheSession()
		{
			LevelSessionTests.LoadL1();
			ConsoleManager console = CreateConsole();
			GameManager.Instance.SetState(GameStates.Start);

			Type(console, "loselevel");

			Assert.True(Engine.RunUntil(() => GameManager.Instance.currentGameState == GameStates.Lose, 200), "the level was not lost");
		}
	}
}
