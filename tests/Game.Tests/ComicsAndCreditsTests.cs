using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The comics scenes that LevelManager loads between the menu and the levels, and the credits
	/// opened from the settings dialog.
	/// </summary>
	public class ComicsAndCreditsTests : EngineFixture
	{
		static void Click(Component control)
		{
			control.gameObject.SendMessage("OnClick");
		}

		/// <summary>
		/// Runs frames until the named comics scene holds its book, and returns it.
		/// </summary>
		static ComicsBook Book(string scene)
		{
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == scene && Object.FindObjectOfType<ComicsBook>() != null, 200), "the comics did not load");
			return Object.FindObjectOfType<ComicsBook>();
		}

		static Component Button(ComicsBook book, string name)
		{
			return book.GetComponentsInChildren<UIButtonMessage>(true).Single(b => b.name == name);
		}

		static bool Shown(ComicsListController page)
		{
			return page.frameList.All(f => f.frameTweenContainer.GetComponent<UIWidget>().color == Color.white);
		}

		[Fact]
		public void ALevelsIntroComicsPlaysItsPagesToTheEndAndItsNextButtonLoadsTheLevel()
		{
			StartTests.Boot();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("L2", GameModes.Normal);
			bool loaded = false;
			LevelManager.Instance.LevelLoaded += (s, e) => loaded = true;

			LevelManager.Instance.LoadLevel(level);
			ComicsBook book = Book(level.LevelSL.introComicsName);
			Assert.True(Engine.RunUntil(() => Shown(book.lists[0]), 100), "the first page was not shown");
			Assert.False(Shown(book.lists[1]));
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && book.tweenContainer.Playing, 200), "the comics did not play to its end");
			Assert.False(Shown(book.lists[0]));

			Click(Button(book, "NextButton"));
			Assert.True(Engine.RunUntil(() => loaded, 500), "the level did not load");
			Assert.Equal(level.LevelSL.sceneName, Application.loadedLevelName);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheFirstPlaysComicsSkippedPageByPageReturnsToTheMenu()
		{
			MenuScreens2Tests.Boot();
			UIPanelController play = MenuScreens2Tests.Panel("PlayMenuPanel", go =>
			{
				go.AddComponent<PlayMenuController>();
				var button = new GameObject("PlayButton");
				button.transform.parent = go.transform;
				UIButtonMessage message = button.AddComponent<UIButtonMessage>();
				message.target = go;
				message.functionName = "PlayButtonClick";
			});
			MenuScreens2Tests.Menu(play);
			bool menu = false;
			LevelManager.Instance.MenuLoaded += (s, e) => menu = true;

			Click(play.transform.FindChild("PlayButton"));
			ComicsBook book = Book("ComicsIntro");
			Engine.Frame();
			Component screen = Button(book, "ScreenButton");
			Click(screen);
			Assert.True(Engine.RunUntil(() => Shown(book.lists[0]), 50), "the first tap did not show the page");
			Click(screen);
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && !Shown(book.lists[0]), 50), "the second tap did not turn the page");
			Click(screen);
			Assert.True(book.tweenContainer.Playing);
			Click(screen);
			Assert.True(Engine.RunUntil(() => menu, 500), "the menu did not load");
			Assert.Equal("MenuScene", Application.loadedLevelName);
			Assert.False(ProfileManager.Instance.Profile.Get("FirstPlay", true));
			Assert.Equal("LevelSelectPanel", LevelManager.Instance.SavePanelState);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ReplayAtTheEndPlaysTheComicsAgainFromItsFirstPageWithItsMusic()
		{
			StartTests.Boot();
			LevelManager.Instance.StartComics("ComicsIntro");
			ComicsBook book = Book("ComicsIntro");
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && book.tweenContainer.Playing, 300), "the comics did not play to its end");
			AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == book.musicBackground);
			music.Stop();

			Click(Button(book, "ReplayButton"));
			Assert.True(music.isPlaying);
			Assert.True(book.tweenContainer.Forward); // the end panel leaves
			Assert.True(Engine.RunUntil(() => Shown(book.lists[0]) && !Shown(book.lists[1]), 100), "the first page was not shown again");
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && book.tweenContainer.Playing, 200), "the comics did not play to its end again");
			Assert.Empty(Errors);
		}
	}
}
