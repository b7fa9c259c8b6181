using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.prerequisits;
using com.fenbenix.td.resource;
using UnityEngine;
using Xunit;
using M = Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The menu's encyclopedia that the start builds, opened from the play menu: its enemy, card and
	/// story grids built from the data, each entry locked or unlocked by its unlock_prerequisite,
	/// shown on the info card, and its comics.
	/// </summary>
	public class EncyclopediaTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// Opens the encyclopedia that the start builds from the play menu; its grids, built in its
		/// Start, and its tab manager's first tab come a frame or two on.
		/// </summary>
		static PanelEncyclopediaController Open()
		{
			M.Shown(M.MainMenu, "PlayMenuPanel");
			M.Click("PlayMenuPanel/EncyclopediaButton");
			return Shown();
		}

		static PanelEncyclopediaController Shown()
		{
			M.Shown(M.MainMenu, "EncyclopediaPanel");
			Engine.Frames(2);
			return M.Find("EncyclopediaPanel").GetComponent<PanelEncyclopediaController>();
		}

		/// <summary>
		/// Back to the play menu and the encyclopedia again.
		/// </summary>
		static void Reopen()
		{
			M.Click("EncyclopediaPanel/BackButton");
			Open();
		}

		/// <summary>
		/// A grid's entries, and one by the name after its "index/" prefix.
		/// </summary>
		static ItemEncyclopediaData[] Entries(UIGrid grid)
		{
			return grid.GetComponentsInChildren<ItemEncyclopediaData>(true);
		}

		static ItemEncyclopediaData Entry(UIGrid grid, string name)
		{
			return Entries(grid).Single(e => e.name.Substring(e.name.IndexOf('/') + 1) == name);
		}

		static bool Unlocked(ItemEncyclopediaData entry)
		{
			Assert.Equal(entry.bm.enabled, !entry.iconLock.enabled);
			return entry.bm.enabled;
		}

		static InfoCardController InfoCard(PanelEncyclopediaController screen)
		{
			return screen.infoCardPos.GetComponentsInChildren<InfoCardController>(true).Single();
		}

		[Fact]
		public void TheScreenListsTheDatasEntriesLockedAsTheirPrerequisitesSayAndTheConsoleOpensThemAll()
		{
			M.Boot();
			PanelEncyclopediaController screen = Open();

			Assert.Equal(new[] { "n_small_creep", "n_base_creep" }, Entries(screen.enemyGrid).Select(e => e.gameEntitySL.name));
			// Towers, then enchants, then magic, as the card table lists them, named by card index.
			int order(CardSL c) => c.category == CardCategories.Tower ? 0 : c.category == CardCategories.Enchant ? 1 : 2;
			Assert.Equal(ResourceManager.Instance.Cards.items.Where(c => c.category != CardCategories.Creeps).OrderBy(order).Select(c => c.index + "/" + c.key), Entries(screen.cardGrid).Select(e => e.name));
			Assert.Equal("hero", screen.storyGrid.transform.GetChild(0).GetComponentsInChildren<ItemEncyclopediaData>().Single().hero.name);
			Assert.True(Unlocked(Entry(screen.enemyGrid, "n_small_creep")));
			Assert.False(Unlocked(Entry(screen.enemyGrid, "n_base_creep")));
			Assert.True(Unlocked(Entry(screen.cardGrid, "Shoot_tower")));
			Assert.True(Unlocked(Entry(screen.cardGrid, "Small_AOE_magic")));
			Assert.False(Unlocked(Entry(screen.cardGrid, "Cone_tower")));
			Assert.False(Unlocked(Entry(screen.cardGrid, "Air_tower")));
			Assert.False(Unlocked(Entry(screen.cardGrid, "Mine_magic")));
			Transform comics = screen.storyGrid.transform.GetChild(1);
			Assert.True(comics.FindChild("Header").gameObject.active);
			Assert.True(comics.FindChild("Encyclop_comiks_s_01").gameObject.active);
			Assert.False(comics.FindChild("Encyclop_comiks_s_02").gameObject.active);
			// The first creep is shown and checked.
			Assert.True(InfoCard(screen).gameObject.activeInHierarchy);
			Assert.Equal(Cards.n_small_creep, InfoCard(screen).CurrentCard.Key);
			Assert.True(Entry(screen.enemyGrid, "n_small_creep").check.isChecked);

			ConsoleManager console = HostConsole.Create();
			HostConsole.Type(console, "openallitemencyclopedia");
			Reopen();
			Assert.True(Entries(screen.enemyGrid).Concat(Entries(screen.cardGrid)).All(Unlocked));
			Assert.True(comics.FindChild("Encyclop_comiks_s_02").gameObject.active);
			// Typed again, it locks them back on the next opening.
			HostConsole.Type(console, "openallitemencyclopedia");
			Reopen();
			Assert.False(Unlocked(Entry(screen.enemyGrid, "n_base_creep")));
			Assert.False(comics.FindChild("Encyclop_comiks_s_02").gameObject.active);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		static void Switch(PanelEncyclopediaController screen, string tab)
		{
			M.Click("EncyclopediaPanel/Tabs/" + tab + "Tab");
			UIPanelManager tabs = screen.tabControl.panelManager;
			Assert.True(Engine.RunUntil(() => !tabs.Changing && tabs.CurrentPanel.name == tab, 100));
		}

		[Fact]
		public void ClickingAnUnlockedCardShowsItOnTheInfoCardAndACardTheProfileOpenedIsUnlockedOnTheNextStart()
		{
			M.Boot();
			PanelEncyclopediaController screen = Open();
			Switch(screen, "Card");
			InfoCardController info = InfoCard(screen);
			// The tab opens on the first tower.
			Assert.Equal(Cards.Shoot_tower, info.CurrentCard.Key);

			ItemEncyclopediaData magic = Entry(screen.cardGrid, "Small_AOE_magic");
			M.Click(magic);
			Assert.Equal(Cards.Small_AOE_magic, info.CurrentCard.Key);
			Assert.Equal(info.CurrentCard.Params.Title, info.titleLabel.text);
			Assert.True(magic.check.isChecked);
			// A locked entry takes no click.
			M.Click(Entry(screen.cardGrid, "Mine_magic"));
			Assert.Equal(Cards.Small_AOE_magic, info.CurrentCard.Key);
			Assert.False(Entry(screen.cardGrid, "Mine_magic").check.isChecked);
			Switch(screen, "Enemy");
			M.Click(Entry(screen.enemyGrid, "n_small_creep"));
			Assert.Equal(Cards.n_small_creep, info.CurrentCard.Key);
			Assert.Equal(info.CurrentCard.Params.Title, info.titleLabel.text);

			// Opened as a loot card opens it: the mark is saved and unlocks the entry though its
			// prerequisite still fails.
			ProfileManager.Instance.EncyclopediaOpenCard(ProfileHelper.CreateCard(Cards.Mine_magic));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
			Engine.Reset();
			M.Boot();
			screen = Open();
			Assert.False(ResourceManager.Instance.CardResources[Cards.Mine_magic].EntitySL.unlock_prerequisite.Confirm(Profile));
			Assert.True(Unlocked(Entry(screen.cardGrid, "Mine_magic")));
			Assert.False(Unlocked(Entry(screen.cardGrid, "Cone_tower")));
		}

		[Fact]
		public void AStorysComicShowsItsInfoStartsItsComicsSceneAndTheReturnReopensTheStoryTab()
		{
			M.Boot();
			PanelEncyclopediaController screen = Open();
			Switch(screen, "Story");
			InfoCardController info = InfoCard(screen);
			// The tab opens on the first hero.
			Assert.Null(info.CurrentCard);
			Assert.Equal("The Keeper", info.titleLabel.text);

			M.Click(screen.storyGrid.transform.GetChild(1).FindChild("Encyclop_comiks_s_01"));
			Assert.False(info.gameObject.active);
			Assert.True(screen.comicsInfo.active);
			Assert.Equal("comics_s_01_info", screen.comicsInfo.transform.FindChild("ComicsIcon").GetComponent<UISprite>().spriteName);
			Assert.Equal("How the Keeper came to the village.", screen.comicsInfo.transform.FindChild("StoryLabel").GetComponent<UILabel>().text);
			bool menuLoaded = false;
			LevelManager.Instance.MenuLoaded += (s, e) => menuLoaded = true;

			M.Click(screen.comicsInfo.transform.FindChild("PlayButton"));
			Assert.Equal("EncyclopediaPanel", LevelManager.Instance.SavePanelState);
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "ComicsStory1" && Object.FindObjectOfType<ComicsBook>() != null, 200), "the comics did not load");
			ComicsBook book = Object.FindObjectOfType<ComicsBook>();
			Assert.True(Engine.RunUntil(() => book.tweenContainer.Playing, 300), "the comics did not play to its end");
			M.Click(book.GetComponentsInChildren<UIButtonMessage>(true).Single(b => b.name == "NextButton"));
			Assert.True(Engine.RunUntil(() => menuLoaded, 500), "the menu did not load");

			screen = Shown();
			Assert.Equal("Story", screen.tabControl.panelManager.CurrentPanel.name);
			Assert.Equal("None", LevelManager.Instance.SavePanelState);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void ThePrerequisitesCompareTheProfileCountAndSearchItsCollectionFindCardsAndCombineAsTheDataSays()
		{
			M.Boot();
			ConsoleManager console = HostConsole.Create();
			System.Func<Cards, PrerequisiteSL> of = key => ResourceManager.Instance.CardResources[key].EntitySL.unlock_prerequisite;
			PrerequisiteSL levelTwo = of(Cards.n_base_creep), stoneAndGold = of(Cards.Cone_tower), fireOrLevelFive = of(Cards.Air_tower), anyRay = of(Cards.Mine_magic), none = of(Cards.Shoot_tower);
			PrerequisiteSL sevenCards = ResourceManager.Instance.EncyclopediaStory.GetComicsDataAtName("Encyclop_comiks_s_02").unlock_prerequisite;
			// No prerequisite: any profile passes, nothing else.
			Assert.True(none.Confirm(Profile));
			Assert.False(none.Confirm(null));

			// Level >= 2.
			Assert.False(levelTwo.Confirm(Profile));
			float progress;
			HostConsole.Type(console, "addexpa " + (Profile.ExpForNextLevel(out progress) - Profile.Exp));
			Assert.Equal(2, Profile.Level);
			Assert.True(levelTwo.Confirm(Profile));

			// Stone tower in the deck and gold > 100 (strictly): the deck holds it, the gold decides.
			Assert.True(Profile.InDeck(Cards.Stone_tower));
			HostConsole.Type(console, "addgold " + (100 - Profile.Gold));
			Assert.False(stoneAndGold.Confirm(Profile));
			HostConsole.Type(console, "addgold 1");
			Assert.True(stoneAndGold.Confirm(Profile));

			// Fire tower owned or level >= 5; any collection card a Ray tower; at least seven cards.
			Assert.Equal(5, Profile.CurrentCollection.Count);
			Assert.False(fireOrLevelFive.Confirm(Profile));
			HostConsole.Type(console, "addcard fire_tower");
			Assert.True(fireOrLevelFive.Confirm(Profile));
			Assert.False(anyRay.Confirm(Profile));
			Assert.False(sevenCards.Confirm(Profile));
			HostConsole.Type(console, "addcard ray_tower");
			Assert.True(anyRay.Confirm(Profile));
			Assert.True(sevenCards.Confirm(Profile));
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
