/*
 * Tests the comics scenes that play before a level or on a first play, and the credits opened from
 * the settings dialog. Book waits for the named scene and its ComicsBook. Shown treats a page as
 * shown when every frame widget is exactly white. Across the tests, the book's end is taken to be
 * reached when the second page is shown and the book's tween container is playing. LevelLoaded and
 * MenuLoaded handlers are attached before each load so they catch it. Music finds the one music
 * source that is playing, which shows when the credits switch tracks.
 */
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
			// Both checks are needed: the scene name alone does not show that the book exists yet.
			// The loop gives up after 200 frames.
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == scene && Object.FindObjectOfType<ComicsBook>() != null, 200), "the comics did not load");
			return Object.FindObjectOfType<ComicsBook>();
		}

		static Component Button(ComicsBook book, string name)
		{
			return book.GetComponentsInChildren<UIButtonMessage>(true).Single(b => b.name == name);
		}

		static bool Shown(ComicsListController page)
		{
			// All over an empty frame list is true, so a page with no frames counts as shown.
			return page.frameList.All(f => f.frameTweenContainer.GetComponent<UIWidget>().color == Color.white);
		}

		[Fact]
		public void ALevelsIntroComicsPlaysItsPagesToTheEndAndItsNextButtonLoadsTheLevel()
		{
			StartTests.Boot();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Boss01", GameModes.Normal);
			bool loaded = false;
			// The handler is attached before LoadLevel, so the flag catches a load that completes
			// during the following frames.
			LevelManager.Instance.LevelLoaded += (s, e) => loaded = true;

			LevelManager.Instance.LoadLevel(level);
			ComicsBook book = Book(level.LevelSL.introComicsName);
			Assert.True(Engine.RunUntil(() => Shown(book.lists[0]), 100), "the first page was not shown");
			// Only the first page shows at first. Once the end is reached, the first page is
			// hidden again.
			Assert.False(Shown(book.lists[1]));
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && book.tweenContainer.Playing, 200), "the comics did not play to its end");
			Assert.False(Shown(book.lists[0]));

			Click(Button(book, "NextButton"));
			Assert.True(Engine.RunUntil(() => loaded, 500), "the level did not load");
			Assert.Equal(level.LevelSL.sceneName, Application.loadedLevelName);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ALevelTriedBeforeLoadsWithoutItsIntroComics()
		{
			StartTests.Boot();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Boss01", GameModes.Normal);
			// One recorded loss marks the level as tried. The set gathers every scene name seen on
			// each frame, so even a brief pass through the intro comics would be caught.
			level.Loses = 1;
			bool loaded = false;
			LevelManager.Instance.LevelLoaded += (s, e) => loaded = true;
			var scenes = new System.Collections.Generic.HashSet<string>();

			LevelManager.Instance.LoadLevel(level);
			Assert.True(Engine.RunUntil(() => { scenes.Add(Application.loadedLevelName); return loaded; }, 500), "the level did not load");
			Assert.DoesNotContain(level.LevelSL.introComicsName, scenes);
			Assert.Equal(level.LevelSL.sceneName, Application.loadedLevelName);
		}

		[Fact]
		public void TheFirstPlaysComicsSkippedPageByPageReturnsToTheMenu()
		{
			MenuScreens2Tests.Boot();
			MenuScreens2Tests.Shown(MenuScreens2Tests.MainMenu, "PlayMenuPanel");
			bool menu = false;
			LevelManager.Instance.MenuLoaded += (s, e) => menu = true;

			// The first play goes through the ComicsIntro scene before the menu.
			MenuScreens2Tests.Click("PlayMenuPanel/PlayButton");
			ComicsBook book = Book("ComicsIntro");
			Engine.Frame();
			Component screen = Button(book, "ScreenButton");
			// Four taps on the screen button each move the book one step: they show the first
			// page, turn to the second, reach the end panel and then leave for the menu.
			Click(screen);
			Assert.True(Engine.RunUntil(() => Shown(book.lists[0]), 50), "the first tap did not show the page");
			Click(screen);
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && !Shown(book.lists[0]), 50), "the second tap did not turn the page");
			Click(screen);
			Assert.True(book.tweenContainer.Playing);
			Click(screen);
			Assert.True(Engine.RunUntil(() => menu, 500), "the menu did not load");
			Assert.Equal("MenuScene", Application.loadedLevelName);
			// Get falls back to true, so false here means the first-play flag was written as
			// false.
			Assert.False(ProfileManager.Instance.Profile.Get("FirstPlay", true));
			// The level select panel was saved as the panel state, so the menu opens on the map.
			Assert.Equal("LevelSelectPanel", LevelManager.Instance.SavePanelState);
			// Back in the menu, the map.
			MenuScreens2Tests.Shown(MenuScreens2Tests.MainMenu, "LevelSelectPanel");
			Assert.Empty(Errors);
		}

		[Fact]
		public void ReplayAtTheEndPlaysTheComicsAgainFromItsFirstPageWithItsMusic()
		{
			StartTests.Boot();
			// StartComics loads the scene directly, with no level after it.
			LevelManager.Instance.StartComics("ComicsIntro");
			ComicsBook book = Book("ComicsIntro");
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && book.tweenContainer.Playing, 300), "the comics did not play to its end");
			AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == book.musicBackground);
			// The music is stopped first, so a playing source after the replay proves that the
			// replay restarted it.
			music.Stop();

			Click(Button(book, "ReplayButton"));
			Assert.True(music.isPlaying);
			Assert.True(book.tweenContainer.Forward); // the end panel leaves
			// The replay starts again from the first page, with the second page hidden, and plays
			// through to the end once more.
			Assert.True(Engine.RunUntil(() => Shown(book.lists[0]) && !Shown(book.lists[1]), 100), "the first page was not shown again");
			Assert.True(Engine.RunUntil(() => Shown(book.lists[1]) && book.tweenContainer.Playing, 200), "the comics did not play to its end again");
			Assert.Empty(Errors);
		}

		static AudioSource Music()
		{
			// SingleOrDefault gives null when no music plays and throws when more than one does,
			// so the checks that use it also require a single playing track.
			return Object.FindObjectsOfType<BaseSoundMediator>().Where(m => m.AudioTypeValue == AudioType.MUSIC && m.Source.isPlaying).Select(m => m.Source).SingleOrDefault();
		}

		/// <summary>
		/// From the menu, the settings dialog's Credits button; returns the main menu's panels once
		/// the credits are shown.
		/// </summary>
		static UIPanelManager OpenCredits()
		{
			MenuScreens2Tests.Boot();
			// Menu mode is passed so the settings dialog opens in its menu form, the one holding
			// CreditsButton.
			MessageBoxManager.Instance.ShowSettings(GlobalModes.Menu);
			Engine.Frame();
			SettingsMessageBoxController settings = MessageBoxManager.Instance.GetComponentInChildren<SettingsMessageBoxController>();
			Click(settings.transform.FindChild("CreditsButton"));
			UIPanelManager menu = GameObject.Find("01_MainMenu").GetComponent<UIPanelManager>();
			// The panel name is read only after the change ends, so a panel still in transition
			// does not count.
			Assert.True(Engine.RunUntil(() => !menu.Changing && menu.CurrentPanel.name == "CreditsPanel", 50), "the credits were not shown");
			return menu;
		}

		[Fact]
		public void TheSettingsCreditsButtonLaysOutTheCreditsSectionsAndTheirBackButtonReturnsToThePlayMenu()
		{
			UIPanelManager menu = OpenCredits();
			Engine.Frame();
			CreditsViewController credits = menu.CurrentPanel.GetComponent<CreditsViewController>();

			CreditSectionController[] sections = credits.container.GetComponentsInChildren<CreditSectionController>();
			// The two sections stack downward at steps of 110: -110 and -220.
			Assert.Equal(new[] { "Team", "Thanks to" }, sections.Select(c => c.sectionLabel.text));
			Assert.Equal(new[] { -110f, -220f }, sections.Select(c => c.transform.localPosition.y));
			// Skip(1) passes over each section's heading label, leaving only its entries. In the
			// second section these lie 30 apart, at -50 and -80.
			Assert.Equal(new[] { "The developers" }, sections[0].GetComponentsInChildren<UILabel>().Skip(1).Select(l => l.text));
			Assert.Equal(new[] { "Our players", "Our testers" }, sections[1].GetComponentsInChildren<UILabel>().Skip(1).Select(l => l.text));
			Assert.Equal(new[] { -50f, -80f }, sections[1].GetComponentsInChildren<UILabel>().Skip(1).Select(l => l.transform.localPosition.y));
			Assert.Equal("Credits_menu_music", Music().clip.name);

			Click(credits.backButton.transform);
			Assert.True(Engine.RunUntil(() => !menu.Changing && menu.CurrentPanel.name == "PlayMenuPanel", 50), "the back button did not return");
			// Going back deactivates the credits panel, and the main menu music replaces the
			// credits track.
			Assert.False(credits.gameObject.activeSelf);
			Assert.Equal("Main_menu_music", Music().clip.name);
			Assert.Empty(Errors);
		}

		[Fact]
		public void TheCreditsGoBackByThemselvesOnceTheirLastSectionHasScrolledPast()
		{
			UIPanelManager menu = OpenCredits();
			CreditsViewController credits = menu.CurrentPanel.GetComponent<CreditsViewController>();
			Engine.Frames(10);
			Assert.Equal("CreditsPanel", menu.CurrentPanel.name);
			// After 10 frames the credits are still showing, and their container has not yet
			// scrolled a full screen height down.
			Assert.True(credits.container.transform.localPosition.y > -Screen.height);

			// The 3000-frame limit leaves room for the whole scroll.
			Assert.True(Engine.RunUntil(() => menu.CurrentPanel.name == "PlayMenuPanel", 3000), "the credits did not end");
			Assert.True(credits.tweenDy < 0); // set back, so that no second click follows
			Assert.Empty(Errors);
		}
	}
}
