/*
 * Checks the session deck bar in Level01: how the tower and magic bars list the profile's cards,
 * price them and enable them against the gold, and what a drag or a click on a card and then on a
 * tile, tower or creep does to the play state, the gold, the towers and the cooldowns. The
 * internal helpers load the level, wait for the bars to take input, change the gold and call the
 * first wave, and other test classes reuse them. A test loads first with LoadL1 or
 * LoadL1WithSpell, calls Play before any input and Creeps before a spell needs a target.
 */
using System;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.logic;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DeckBarTests : EngineFixture
	{
		/// <summary>
		/// Looks up the DeckPanel object by name on each call and returns its first bar of the
		/// category; First throws if there is none.
		/// </summary>
		internal static SessionDeckUIPanelController Bar(CardCategories category)
		{
			return GameObject.Find("DeckPanel").GetComponent<DeckPanelController>().DeckList.First(b => b.cardsCategory == category);
		}

		/// <summary>
		/// Searches the tower bar, then the magic bar, which also holds the enchant, and returns
		/// the first card with the key.
		/// </summary>
		static SessionDeckCardUIButton Card(Cards key)
		{
			return Bar(CardCategories.Tower).DeckCards.Concat(Bar(CardCategories.Magic).DeckCards).First(c => c.cardItem.Key == key);
		}

		/// <summary>
		/// The gold is the Gold field's value on the GameManager's current modifier.
		/// </summary>
		static float Gold
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue; }
		}

		/// <summary>
		/// Applies a one-field modifier adding the amount as a real value; a negative amount lowers
		/// the gold, so AddGold(42 - Gold) sets it to exactly 42, e.g. from 100 it adds -58.
		/// </summary>
		internal static void AddGold(float gold)
		{
			var field = new ModifierField { modType = ModifierFieldTypes.Gold, modValue = gold, isApplyToDefault = false };
			field.valueType.type = ModifierValueTypes.isRealValue;
			GameManager.Instance.modifierComponent.ApplyModifier(new Modifier(new[] { field }), false);
		}

		static MapWaypointEntity Tile(string name)
		{
			return GameObject.Find(name).GetComponent<MapWaypointEntity>();
		}

		/// <summary>
		/// Level01 loaded as LoadL1 does, the spell's card added to the profile's spell deck first.
		/// </summary>
		internal static void LoadL1WithSpell(Cards spell)
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			Profile profile = ProfileManager.Instance.Profile;
			Card card = ProfileHelper.CreateCard(spell);
			// The new card goes into CurrentCollection under its Id, then a slot at index 2 of the
			// magic deck, built on that collection, points at that Id.
			profile.CurrentCollection.Add(card.Id, card);
			profile.MagicDeck.Add(2, new DeckSlot(profile.CurrentCollection) { Index = 2, CardId = card.Id });
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(profile.GetLevelStatistic("Level01", GameModes.Normal));
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
		}

		/// <summary>
		/// Level01 started, once the bar takes input (after its activation delay).
		/// </summary>
		internal static void Play()
		{
			GameManager.Instance.SetState(GameStates.Start);
			// The bars take input only after an activation delay; both must turn interactive
			// within 40 frames.
			Assert.True(Engine.RunUntil(() => Bar(CardCategories.Tower).Interactive && Bar(CardCategories.Magic).Interactive, 40), "the bar took no input");
		}

		/// <summary>
		/// The first wave called and run until its creeps walk.
		/// </summary>
		internal static BaseEnemyEntity[] Creeps()
		{
			WavesManager.Instance.DifficultyCoef = 3; // the spell's 5 does not kill
			WavesManager.Instance.CallNextWave();
			// Active, living creeps in pool order, unsorted; at least two must walk within 400
			// frames.
			Func<BaseEnemyEntity[]> walking = () => WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).ToArray();
			Assert.True(Engine.RunUntil(() => walking().Length >= 2, 400), "the creeps did not come");
			return walking();
		}

		static float Health(GameEntity entity)
		{
			return entity.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue;
		}

		[Fact]
		public void TheBarShowsTheDecksCardsWithTheirEntitiesPricesAndDisablesTheTowersTheGoldDoesNotCover()
		{
			LevelSessionTests.LoadL1();
			// The bars keep the decks' order: three towers, then the magic deck's two cards, the
			// enchant among them.
			Assert.Equal(new[] { Cards.Shoot_tower, Cards.Stone_tower, Cards.Frost_tower }, Bar(CardCategories.Tower).DeckCards.Select(c => c.cardItem.Key));
			Assert.Equal(new[] { Cards.AOE_magic, Cards.Damage_enchant }, Bar(CardCategories.Magic).DeckCards.Select(c => c.cardItem.Key));
			Assert.Equal(new[] { 30f, 45f, 40f }, Bar(CardCategories.Tower).DeckCards.Select(c => c.price)); // the towers' Gold
			Assert.Equal(15, Card(Cards.AOE_magic).cooldown); // the spell's Cooldown

			// With 42 gold only the stone tower's 45 is out of reach; the shoot tower's 30 and the
			// frost tower's 40 stay Normal.
			AddGold(42 - Gold);
			Assert.Equal(new[] { StateEnum.Normal, StateEnum.Disabled, StateEnum.Normal }, Bar(CardCategories.Tower).DeckCards.Select(c => c.currentState));
			Assert.Empty(Errors);
		}

		[Fact]
		public void ATowerCardDraggedOntoABuildTileBuildsItsTowerThereForItsPrice()
		{
			LevelSessionTests.LoadL1();
			Play();
			float gold = Gold;
			MapWaypointEntity tile = Tile("t_2_0");

			// Dragging the card 60 units and dropping it on t_2_0 builds there; after the drop the
			// play state is back to None.
			UICamera.Drag(Card(Cards.Shoot_tower).gameObject, new Vector2(0, 60), tile.gameObject);

			BaseTowerEntity tower = Assert.IsType<BaseTowerEntity>(tile.occupiedBy);
			Assert.Equal(Cards.Shoot_tower, tower.towerType);
			Assert.Contains(tower, MapManager.Instance.placedTowers);
			Assert.Equal(gold - 30, Gold);
			Assert.Equal(StateEnum.Normal, Card(Cards.Shoot_tower).currentState);
			Assert.Equal(GamePlayStates.None, GameManager.Instance.currentPlayState);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ASpellCardClickedThenCastAtACreepHitsItAndCoolsDown()
		{
			LevelSessionTests.LoadL1();
			Play();
			BaseEnemyEntity[] creeps = Creeps();
			float health = Health(creeps[0]);
			float gold = Gold;

			// Clicking the card only chooses the spell (ApplyingMagic); the click on the creep
			// casts it, moves to ApplyMagic and takes the 20 gold.
			UICamera.Click(Card(Cards.AOE_magic).gameObject);
			Assert.Equal(GamePlayStates.ApplyingMagic, GameManager.Instance.currentPlayState);
			UICamera.Click(creeps[0].gameObject);

			Assert.Equal(GamePlayStates.ApplyMagic, GameManager.Instance.currentPlayState);
			Assert.Equal(gold - 20, Gold);
			Assert.Equal(StateEnum.Cooldown, Card(Cards.AOE_magic).currentState);
			// The creep's health must fall by exactly 10 within 30 frames, which it survives at
			// difficulty coefficient 3.
			Assert.True(Engine.RunUntil(() => Health(creeps[0]) == health - 10, 30), "the spell and its splash did not hit the creep");
			// The 15 s cooldown ends within 15 * 20 frames plus 5.
			Assert.True(Engine.RunUntil(() => Card(Cards.AOE_magic).currentState == StateEnum.Normal, 15 * 20 + 5), "the spell did not cool down");
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnEnchantCardClickedThenOnATowerEnchantsItsShooterUntilItsCooldownEnds()
		{
			LevelSessionTests.LoadL1();
			Play();
			MapWaypointEntity tile = Tile("t_2_0");
			// Clicking the card and then the tile builds the tower, as dragging does.
			UICamera.Click(Card(Cards.Shoot_tower).gameObject);
			UICamera.Click(tile.gameObject);
			BaseTowerEntity tower = (BaseTowerEntity)tile.occupiedBy;
			float gold = Gold;

			UICamera.Click(Card(Cards.Damage_enchant).gameObject);
			Assert.Equal(GamePlayStates.ApplyingEnchant, GameManager.Instance.currentPlayState);
			UICamera.Click(tile.gameObject);

			BaseEnchantEntity enchant = tower.shooter.appliedEnchant;
			Assert.NotNull(enchant);
			Assert.Equal(Cards.Damage_enchant, enchant.enchantType);
			// The shooter's Health field is its damage, a negative value: the enchant multiplies
			// -4 by 1.2, giving -4.8.
			Assert.Equal(-4 * 1.2f, tower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue, 3);
			Assert.Equal(gold - 15, Gold);
			// After use the enchant's card is Deselected, not cooling down as a cast spell's is.
			Assert.Equal(StateEnum.Deselected, Card(Cards.Damage_enchant).currentState);
			// The enchant lasts 10 s, 10 * 20 frames plus 5, and then the shooter is back to -4.
			Assert.True(Engine.RunUntil(() => tower.shooter.appliedEnchant == null, 10 * 20 + 5), "the enchant did not end");
			Assert.Equal(-4, tower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health).modValue, 3);
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnEnchantOrSpellTheGoldDoesNotCoverIsRefusedWhereUsedAndTheSpellStaysChosenUntilTheGoldCoversIt()
		{
			LevelSessionTests.LoadL1();
			Play();
			BaseEnemyEntity[] creeps = Creeps();
			MapWaypointEntity tile = Tile("t_2_0");
			// PlaceTower builds directly, without the bar or its price; the gold is then set to
			// 10.
			BaseTowerEntity tower = MapManager.Instance.PlaceTower(Card(Cards.Shoot_tower).cardItem, (FieldTileEntity)tile);
			AddGold(10 - Gold);
			float health = Health(creeps[0]);

			UICamera.Click(Card(Cards.Damage_enchant).gameObject); // 15 gold
			UICamera.Click(tile.gameObject);
			// At 10 gold the 15 enchant is refused on the tile, and the enchant stays chosen.
			Assert.Null(tower.shooter.appliedEnchant);
			Assert.Equal(GamePlayStates.ApplyingEnchant, GameManager.Instance.currentPlayState);

			// Choosing the spell replaces the chosen enchant; its 20 is refused at the creep too,
			// so gold and health stay and the spell stays chosen.
			UICamera.Click(Card(Cards.AOE_magic).gameObject); // 20 gold
			UICamera.Click(creeps[0].gameObject);
			Assert.Equal(10, Gold);
			Assert.Equal(health, Health(creeps[0]));
			Assert.Equal(GamePlayStates.ApplyingMagic, GameManager.Instance.currentPlayState);

			// 10 more makes exactly 20, so the next click on the creep casts and leaves 0.
			AddGold(10);
			UICamera.Click(creeps[0].gameObject);
			Assert.Equal(GamePlayStates.ApplyMagic, GameManager.Instance.currentPlayState);
			Assert.Equal(0, Gold);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ACastSpellCoolsDownForItsOwnCooldownTheOtherSpellsForTheGlobalOneAndACoolingCardTakesNoClick()
		{
			LoadL1WithSpell(Cards.Small_AOE_magic);
			Play();
			BaseEnemyEntity[] creeps = Creeps();

			UICamera.Click(Card(Cards.AOE_magic).gameObject);
			UICamera.Click(creeps[0].gameObject);
			// The cast spell starts its own 15 s cooldown, and the other spell the global 1 s one;
			// the enchant is untouched.
			Assert.Equal(StateEnum.Cooldown, Card(Cards.AOE_magic).currentState);
			Assert.Equal(15, Card(Cards.AOE_magic).cooldown);
			Assert.Equal(StateEnum.Cooldown, Card(Cards.Small_AOE_magic).currentState);
			Assert.Equal(1, Card(Cards.Small_AOE_magic).cooldown); // "globalMagicCooldown"
			Assert.Equal(StateEnum.Normal, Card(Cards.Damage_enchant).currentState); // an enchant is no spell

			UICamera.Click(Card(Cards.AOE_magic).gameObject);
			Assert.Equal(GamePlayStates.ApplyMagic, GameManager.Instance.currentPlayState); // not chosen again
			// 1 s is 20 frames, so the global cooldown ends within 25; the other spell's card then
			// shows its own 10 again while AOE_magic still cools.
			Assert.True(Engine.RunUntil(() => Card(Cards.Small_AOE_magic).currentState == StateEnum.Normal, 25), "the global cooldown did not end");
			Assert.Equal(10, Card(Cards.Small_AOE_magic).cooldown); // its own again
			Assert.Equal(StateEnum.Cooldown, Card(Cards.AOE_magic).currentState);
			// Once AOE_magic's 15 s end, a click chooses it again.
			Assert.True(Engine.RunUntil(() => Card(Cards.AOE_magic).currentState == StateEnum.Normal, 15 * 20), "the spell did not cool down");
			UICamera.Click(Card(Cards.AOE_magic).gameObject);
			Assert.Equal(GamePlayStates.ApplyingMagic, GameManager.Instance.currentPlayState);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ATowerCardTheGoldDoesNotCoverIsDisabledTakesNoClickAndComesBackWithASplashWhenTheGoldDoes()
		{
			LevelSessionTests.LoadL1();
			Play();
			// The frost card's Splash container raises AllTweensFinished when a splash plays, and
			// the handler counts each one.
			UITweenContainer splash = Card(Cards.Frost_tower).transform.Find("Splash").GetComponent<UITweenContainer>();
			int splashes = 0;
			splash.AllTweensFinished += (sender, e) => splashes++;

			// 35 gold covers only the shoot tower's 30; the stone tower's 45 and the frost tower's
			// 40 are disabled.
			AddGold(35 - Gold);
			Assert.Equal(new[] { StateEnum.Normal, StateEnum.Disabled, StateEnum.Disabled }, Bar(CardCategories.Tower).DeckCards.Select(c => c.currentState));
			// A click on a disabled card neither enables it nor starts building.
			UICamera.Click(Card(Cards.Frost_tower).gameObject);
			Assert.Equal(StateEnum.Disabled, Card(Cards.Frost_tower).currentState);
			Assert.Equal(GamePlayStates.None, GameManager.Instance.currentPlayState);

			AddGold(5); // 40: the frost tower's price
			Assert.Equal(new[] { StateEnum.Normal, StateEnum.Disabled, StateEnum.Normal }, Bar(CardCategories.Tower).DeckCards.Select(c => c.currentState));
			// With a condition that is never true, RunUntil just runs 5 frames, long enough for
			// the splash to finish.
			Engine.RunUntil(() => false, 5);
			Assert.Equal(1, splashes);
			UICamera.Click(Card(Cards.Frost_tower).gameObject);
			Assert.Equal(GamePlayStates.BuildingTower, GameManager.Instance.currentPlayState);
			Assert.Empty(Errors);
		}
		[Fact]
		public void FromTheThirdTowerOfACardItsCardShowsAndItsNextTowerCostsTheUpkeepPriceUntilOneIsSold()
		{
			LevelSessionTests.LoadL1();
			// 200 gold less three towers at 30 leaves 200 - 90 = 110.
			AddGold(200 - Gold);
			Card shoot = Card(Cards.Shoot_tower).cardItem;
			BaseTowerEntity[] towers = new[] { "t_1_0", "t_2_0", "t_3_0" }.Select(t => MapManager.Instance.PlaceTower(shoot, (FieldTileEntity)Tile(t))).ToArray();
			Assert.Equal(110, Gold);
			// 30 raised by 25% is 37.5, which the card shows as 38.
			Assert.Equal(38, Card(Cards.Shoot_tower).price); // 30 and "upkeep1Percent" (25) from "upkeep1Count" (3) towers
			// The frost card keeps its 40, as it has no towers placed.
			Assert.Equal(40, Card(Cards.Frost_tower).price);
			// The fourth tower costs the upkeep price: 110 - 38 = 72.
			Assert.NotNull(MapManager.Instance.PlaceTower(shoot, (FieldTileEntity)Tile("t_4_0")));
			Assert.Equal(72, Gold);

			// Selling two of the four leaves two, fewer than three, so the shoot card's price
			// falls back to 30.
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(towers[0]));
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(towers[1]));
			Assert.Equal(30, Card(Cards.Shoot_tower).price);
			Assert.Empty(Errors);
		}
	}
}
