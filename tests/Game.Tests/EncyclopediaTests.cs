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
	/// The menu's encyclopedia: its enemy, card and story grids built from the data, each entry
	/// locked or unlocked by its unlock_prerequisite, shown on the info card, and its comics.
	/// </summary>
	public class EncyclopediaTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		/// <summary>
		/// An entry as its prefab gives it: its data, the radio checkbox with its check sprite, the
		/// drag contents, the button message calling the screen, the lock icon and its art.
		/// </summary>
		static GameObject Item(string name, string function)
		{
			GameObject item = M.Template(name);
			var data = item.AddComponent<ItemEncyclopediaData>();
			data.check = item.AddComponent<UICheckbox>();
			data.check.checkSprite = M.Build<UISprite>("Check", item.transform, null);
			item.AddComponent<UIDragPanelContents>();
			data.bm = item.AddComponent<UIButtonMessage>();
			data.bm.functionName = function;
			data.iconLock = M.Build<UISprite>("Lock", item.transform, null);
			return item;
		}

		/// <summary>
		/// The encyclopedia panel of the main menu beside the play menu: the tabs (Enemy, Card,
		/// Story panels with their checkboxes), a grid in each under its draggable panel (the story
		/// grid holding the hero grid and the comics grid, whose first child is its header), the
		/// comics info with its play button, the info card's anchor, and the entry templates.
		/// </summary>
		static PanelEncyclopediaController Screen(out UIPanelManager menu)
		{
			GameObject entry = Item("ItemEncyclopedia", "TapElement");
			IconTextFieldController field = M.Build<IconTextFieldController>("IconTextField", entry.transform, null);
			entry.GetComponent<ItemEncyclopediaData>().iconCharacter = M.Build<UISprite>("IconCharacter", field.transform, null);
			GameObject hero = Item("ItemEncyclopediaHero", "TapElementStoryHero");
			hero.GetComponent<ItemEncyclopediaData>().iconCharacter = M.Build<UISprite>("HeroIcon", hero.transform, null);
			GameObject comics = Item("ItemEncyclopediaComics", "TapElementStoryComics");
			M.Build<UISprite>("Icon", comics.transform, null);
			M.Build<UILabel>("Label", comics.transform, null);
			PanelEncyclopediaController screen = null;
			menu = M.Menu(M.Panel("PlayMenuPanel"), M.Panel("EncyclopediaPanel", go =>
			{
				var tabPanels = new GameObject("TabPanels");
				tabPanels.SetActive(false);
				tabPanels.transform.parent = go.transform;
				UIPanelController[] panels = new[] { "Enemy", "Card", "Story" }.Select(n => M.Panel(n)).ToArray();
				foreach (UIPanelController panel in panels)
				{
					panel.transform.parent = tabPanels.transform;
				}
				var tabs = tabPanels.AddComponent<UIPanelManager>();
				tabs.panels = panels;
				tabPanels.SetActive(true);
				UITabControl tabControl = M.Build<UITabControl>("Tabs", go.transform, t =>
				{
					t.panelManager = tabs;
					t.tabs = panels.Select(p => new UITabControl.TabLink { panelName = p.name, checkbox = M.Build<UIImageCheckbox>(p.name + "Tab", t.transform, c => c.radioButtonRoot = t.transform) }).ToArray();
				});
				System.Func<int, UIGrid> grid = i => M.Build<UIGrid>("Grid", M.Build<UIDraggablePanel>("Drag", panels[i].transform, null).transform, null);
				UIGrid storyGrid = grid(2);
				M.Build<UIGrid>("Heroes", storyGrid.transform, null);
				M.Build<UILabel>("Header", M.Build<UIGrid>("Comics", storyGrid.transform, null).transform, null);
				var info = new GameObject("ComicsInfo");
				info.transform.parent = go.transform;
				info.AddComponent<UITweenContainer>();
				M.Build<UISprite>("ComicsIcon", info.transform, null);
				M.Build<UILabel>("StoryLabel", info.transform, null);
				M.Build<UIButtonMessage>("PlayButton", info.transform, b => { b.target = go; b.functionName = "StartComics"; });
				var anchor = new GameObject("InfoCardPos");
				anchor.transform.parent = go.transform;
				screen = go.AddComponent<PanelEncyclopediaController>();
				screen.enemyGrid = grid(0);
				screen.cardGrid = grid(1);
				screen.storyGrid = storyGrid;
				screen.infoCardPrefab = ForgeScreenTests.InfoCardTemplate();
				screen.infoCardPos = anchor.transform;
				screen.ItemEncyclopedia = entry;
				screen.ItemEncyclopediaHero = hero;
				screen.ItemEncyclopediaComics = comics;
				screen.tabControl = tabControl;
				screen.comicsInfo = info;
			}));
			return screen;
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

		static UIImageCheckbox Tab(PanelEncyclopediaController screen, string name)
		{
			return screen.tabControl.tabs.Single(t => t.panelName == name).checkbox;
		}

		static InfoCardController InfoCard(PanelEncyclopediaController screen)
		{
			return screen.infoCardPos.GetComponentsInChildren<InfoCardController>(true).Single();
		}

		[Fact]
		public void TheScreenListsTheDatasEntriesLockedAsTheirPrerequisitesSayAndTheConsoleOpensThemAll()
		{
			M.Boot();
			UIPanelManager menu;
			PanelEncyclopediaController screen = Screen(out menu);
			M.Go(menu, "EncyclopediaPanel");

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
			Assert.Equal(Cards.n_small_creep, InfoCard(screen).CurrentCard.Key);
			Assert.True(Entry(screen.enemyGrid, "n_small_creep").check.isChecked);

			ConsoleManager console = HostConsole.Create();
			HostConsole.Type(console, "openallitemencyclopedia");
			M.Go(menu, "PlayMenuPanel");
			M.Go(menu, "EncyclopediaPanel");
			Assert.True(Entries(screen.enemyGrid).Concat(Entries(screen.cardGrid)).All(Unlocked));
			Assert.True(comics.FindChild("Encyclop_comiks_s_02").gameObject.active);
			// Typed again, it locks them back on the next opening.
			HostConsole.Type(console, "openallitemencyclopedia");
			M.Go(menu, "PlayMenuPanel");
			M.Go(menu, "EncyclopediaPanel");
			Assert.False(Unlocked(Entry(screen.enemyGrid, "n_base_creep")));
			Assert.False(comics.FindChild("Encyclop_comiks_s_02").gameObject.active);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		static void Switch(PanelEncyclopediaController screen, string tab)
		{
			M.Click(Tab(screen, tab));
			UIPanelManager tabs = screen.tabControl.panelManager;
			Assert.True(Engine.RunUntil(() => !tabs.Changing && tabs.CurrentPanel.name == tab, 100));
		}

		[Fact]
		public void ClickingAnUnlockedCardShowsItOnTheInfoCardAndACardTheProfileOpenedIsUnlockedOnTheNextStart()
		{
			M.Boot();
			UIPanelManager menu;
			PanelEncyclopediaController screen = Screen(out menu);
			M.Go(menu, "EncyclopediaPanel");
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
			screen = Screen(out menu);
			M.Go(menu, "EncyclopediaPanel");
			Assert.False(ResourceManager.Instance.CardResources[Cards.Mine_magic].EntitySL.unlock_prerequisite.Confirm(Profile));
			Assert.True(Unlocked(Entry(screen.cardGrid, "Mine_magic")));
			Assert.False(Unlocked(Entry(screen.cardGrid, "Cone_tower")));
		}

		[Fact]
		public void AStorysComicShowsItsInfoStartsItsComicsSceneAndTheReturnReopensTheStoryTab()
		{
			M.Boot();
			UIPanelManager menu;
			PanelEncyclopediaController screen = Screen(out menu);
			M.Go(menu, "EncyclopediaPanel");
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

			screen = Screen(out menu);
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
