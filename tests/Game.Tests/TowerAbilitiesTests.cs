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

		static float Field(GameEntity entity, ModifierFieldTypes type)
		{
			return entity.modifierComponent.currentModifier.GetFieldByType(type).modValue;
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
	}
}
