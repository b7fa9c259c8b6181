using System;
using System.Linq;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TowerAbilitiesTests : EngineFixture
	{
		static float Gold
		{
			get { return GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue; }
		}

		static Card DeckCard(Cards key)
		{
			return Enum.GetValues(typeof(CardCategories)).Cast<CardCategories>().SelectMany(c => ProfileManager.Instance.Profile.GetCardsInDeck(c) ?? new Card[0]).First(c => c != null && c.Key == key);
		}

		static BaseTowerEntity Place(Cards key, string tile)
		{
			return MapManager.Instance.PlaceTower(DeckCard(key), GameObject.Find(tile).GetComponent<FieldTileEntity>());
		}

		[Fact]
		public void AnUpgradeNeedsTheCardsEvolutionChargesItsPriceAndGivesTheShooterItsStats()
		{
			LevelSessionTests.LoadL1();
			BaseTowerEntity tower = Place(Cards.Shoot_tower, "t_2_0");
			float gold = Gold;
			Assert.Null(tower.GetNextUpgrade()); // the deck's card is at evolution 1
			Assert.False(tower.UpgradeTower());

			tower.CardItem.EvolLevel = 2;
			Assert.True(tower.UpgradeTower());
			Assert.Equal(0, tower.UpgradeLevel);
			Assert.Equal(gold - 20, Gold);
			// The upgrade's damage (6) scaled by the card's forge params, as the card screen shows it.
			Assert.Equal(tower.CardItem.Params.GetModifierValue(ModifierFieldTypes.Health, 1), Field(tower.shooter, ModifierFieldTypes.Health), 3);
			Assert.True(Field(tower.shooter, ModifierFieldTypes.Health) <= -6);
			Assert.Null(tower.GetNextUpgrade()); // arrow_shooter has one upgrade
			Assert.False(tower.UpgradeTower());
			Assert.Equal(gold - 20, Gold);
		}

		static float Health(GameEntity entity)
		{
			return Field(entity, ModifierFieldTypes.Health);
		}

		static BaseEnemyEntity[] RunUntilCreeps(int count)
		{
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Func<BaseEnemyEntity[]> creeps = () => WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).ToArray();
			Assert.True(Engine.RunUntil(() => creeps().Length >= count, 400), "the creeps did not come");
			return creeps();
		}

		[Fact]
		public void AnAOESpellCastAtACreepHitsItAndTheCreepsInItsSplashOnce()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 3; // the spell's 5 does not kill
			BaseEnemyEntity[] creeps = RunUntilCreeps(2);
			float[] health = creeps.Select(Health).ToArray();
			BaseMagicEntity magic = MapManager.Instance.MagicPool.GetFreeObject(m => m.magicType == Cards.AOE_magic, Cards.AOE_magic);
			Assert.Equal(15, Field(magic, ModifierFieldTypes.Cooldown));
			Assert.Same(magic, magic.ApplyAtGameEntity(creeps[0]));
			Engine.RunUntil(() => false, 30); // the hit, the splash; the shooter ends after 1 s

			// The bullet hits the target; MagicSplash's sphere (radius 100) then hits every creep in
			// it once, the target too.
			Assert.Equal(health[0] - 10, Health(creeps[0]));
			for (int i = 1; i < creeps.Length; i++)
			{
				float distance = Vector3.Distance(creeps[i].info.transform.position, creeps[0].info.transform.position);
				if (distance < 100 || distance > 150)
				{
					Assert.Equal(distance < 100 ? health[i] - 5 : health[i], Health(creeps[i]));
				}
			}
			Assert.False(magic.shooter.isActive); // one shot (ShootCount), then the spell ends
		}

		[Fact]
		public void TheConsolesKillAllKillsEveryCreepOnTheField()
		{
			LevelSessionTests.LoadL1();
			BaseEnemyEntity[] creeps = RunUntilCreeps(2);
			WavesManager.Instance.AffectAllWithMagic(Cards.Kill_All_magic);
			Assert.True(Engine.RunUntil(() => creeps.All(c => !c.isAlive), 30), "not every creep was killed");
		}

		/// <summary>
		/// The deck bar's enchant card, clicked, then the tower's tile: the map's enchant (from the
		/// start's placeholder prefab) goes on the tower's shooter.
		/// </summary>
		[Fact]
		public void ADamageEnchantRaisesTheShootersDamageUntilItsCooldownEnds()
		{
			LevelSessionTests.LoadL1();
			DeckBarTests.Play();
			BaseTowerEntity tower = Place(Cards.Shoot_tower, "t_2_0");
			GameObject tile = GameObject.Find("t_2_0");
			SessionDeckCardUIButton card = DeckBarTests.Bar(CardCategories.Magic).DeckCards.First(c => c.cardItem.Key == Cards.Damage_enchant);
			UICamera.Click(card.gameObject);
			UICamera.Click(tile);
			BaseEnchantEntity enchant = tower.shooter.appliedEnchant;
			Assert.NotNull(enchant);
			Assert.Equal(Cards.Damage_enchant, enchant.enchantType);
			Assert.Equal(-4 * 1.2f, Health(tower.shooter), 3);

			// The same enchant again (its card cools down meanwhile, so chosen as the card's click chooses it)
			// is refused by the shooter, and costs nothing.
			float gold = Gold;
			GameManager.Instance.SetPlayState(GamePlayStates.ApplyingEnchant, new EntitySelectedEventArgs(card.cardItem));
			Assert.Equal(GamePlayStates.ApplyingEnchant, GameManager.Instance.currentPlayState);
			UICamera.Click(tile);
			Assert.Same(enchant, tower.shooter.appliedEnchant);
			Assert.Equal(gold, Gold);
			Assert.Equal(-4 * 1.2f, Health(tower.shooter), 3);

			Engine.RunUntil(() => false, 150); // 7.5 s of its 10
			Assert.Same(enchant, tower.shooter.appliedEnchant);
			Assert.True(Engine.RunUntil(() => tower.shooter.appliedEnchant == null, 100), "the enchant did not end");
			Assert.Equal(-4, Health(tower.shooter), 3);
			Assert.Empty(Errors);
		}

		/// <summary>
		/// The enchanted tower's icon (the start's "towerIcon" at its "icons_point") shows; the sold
		/// tower takes its shooter's enchant off and hides the icon.
		/// </summary>
		[Fact]
		public void AnEnchantedTowerShowsItsIconAndSoldTakesItsEnchantOff()
		{
			LevelSessionTests.LoadL1();
			DeckBarTests.Play();
			BaseTowerEntity tower = Place(Cards.Shoot_tower, "t_2_0");
			UICamera.Click(DeckBarTests.Bar(CardCategories.Magic).DeckCards.First(c => c.cardItem.Key == Cards.Damage_enchant).gameObject);
			UICamera.Click(GameObject.Find("t_2_0"));
			bool unapplied = false;
			tower.shooter.appliedEnchant.onDeactivated += (s, e) => unapplied = true;
			UIPanel icon = Assert.Single(GameObject.Find("TowerIconsContainer").GetComponentsInChildren<UIPanel>(), p => p.enabled);

			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(tower));
			Assert.True(unapplied);
			Assert.Equal(-4, Health(tower.shooter), 3);
			Assert.False(icon.enabled);
			Assert.Empty(Errors);
		}

		[Fact]
		public void ATalentBoughtInTheProfileLowersTheTowerPriceInTheNextSession()
		{
			StartTests.Boot();
			Profile profile = ProfileManager.Instance.Profile;
			profile.Level = 3; // talent 2 (tower price) asks for level 3 and talent 1 bought
			foreach (string key in new[] { "1", "2" })
			{
				var buy = ProfileManager.Instance.BuyTalent(profile.Talents[key]);
				Assert.Null(buy.Error);
			}
			Assert.Equal(1, profile.Talents["2"].Level);

			Engine.Reset();
			LevelSessionTests.LoadL1();
			float gold = Gold;
			Assert.NotNull(Place(Cards.Shoot_tower, "t_2_0"));
			Assert.Equal(gold - 27, Gold); // 30 less 10%
		}

		[Fact]
		public void AFrostTowersHitSlowsTheCreepOnceForTheSlowdownsDuration()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10; // the creep outlives the slowdown
			BaseTowerEntity tower = Place(Cards.Frost_tower, "t_2_0");
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => tower.shooter.currentEnemyToShoot != null, 400), "no creep came in range");
			BaseEnemyEntity creep = tower.shooter.currentEnemyToShoot;
			float speed = Field(creep, ModifierFieldTypes.Speed), health = Health(creep);
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) < speed, 60), "the creep was not slowed");
			Assert.Equal(speed * 0.6f, Field(creep, ModifierFieldTypes.Speed), 3); // 40% of its base speed off, once
			Engine.RunUntil(() => false, 45); // two more hits replace the slowdown, they don't add to it
			Assert.True(Health(creep) <= health - 3);
			Assert.Equal(speed * 0.6f, Field(creep, ModifierFieldTypes.Speed), 3);

			// With the tower sold no hit renews it: the creep's speed comes back after 2 s.
			GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(tower));
			Assert.True(Engine.RunUntil(() => Field(creep, ModifierFieldTypes.Speed) == speed, 60), "the slowdown did not end");
		}

		[Fact]
		public void AStoneTowersHitSplashesHalfItsDamageOnTheCreepsAroundTheTarget()
		{
			LevelSessionTests.LoadL1();
			WavesManager.Instance.DifficultyCoef = 10;
			BaseTowerEntity tower = Place(Cards.Stone_tower, "t_2_0");
			BaseEnemyEntity[] creeps = RunUntilCreeps(3);
			// The first hit; the splash sphere (radius 100) on the target reports the creeps in it.
			Assert.True(Engine.RunUntil(() => creeps.Any(c => Health(c) < 40), 200), "no hit");
			BaseEnemyEntity target = tower.shooter.currentEnemyToShoot;
			Assert.Equal(40 - 3, Health(target)); // the hit; the splash spares the target
			Assert.Contains(creeps, c => c != target && Vector3.Distance(c.info.transform.position, target.info.transform.position) < 100);
			foreach (BaseEnemyEntity creep in creeps.Where(c => c != target))
			{
				float distance = Vector3.Distance(creep.info.transform.position, target.info.transform.position);
				if (distance < 100)
					Assert.True(Health(creep) < 40, "a creep near the target took no splash");
				else if (distance > 150)
					Assert.Equal(40, Health(creep));
			}
		}
	}
}
