/*
 * Drives Level01 through the fixture's frame loop to check three creep behaviours: the health
 * bar's scale and visibility through hits, death and reuse from the enemy pool; the frost zone
 * spell slowing only the creeps inside it and ending after its lifetime; and a demon portal that a
 * tower does not target and that dies with its demon totem. Each helper builds its scene and
 * returns the entity under test, using loaders and lookups from the other test classes. Frame
 * limits count 20 frames a second, so the zone's 3 s is 3 * 20.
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
	/// <summary>The creep's health bar, the portal creep and the zone spell, in Level01.</summary>
	public class CreepPartsTests : EngineFixture
	{
		/// <summary>
		/// Finds a named child (GreenBar or BlackBar) under the creep's health bar object; a
		/// missing child gives null, and the caller's property access throws.
		/// </summary>
		static Transform Bar(BaseEnemyEntity creep, string name)
		{
			return creep.healthBarComponent.componentGameObject.transform.FindChild(name);
		}

		/// <summary>
		/// The bar counts as shown only when both the green fill and its black backing render;
		/// either one on alone reads as hidden.
		/// </summary>
		static bool Shown(BaseEnemyEntity creep)
		{
			return Bar(creep, "GreenBar").renderer.enabled && Bar(creep, "BlackBar").renderer.enabled;
		}

		/// <summary>Level01 from the start, its first wave called, and its first creep.</summary>
		static BaseEnemyEntity FirstSmallCreep()
		{
			LevelSessionTests.LoadL1();
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			// Waits up to 200 frames for a small creep of the wave, so the test fails with a
			// message rather than indexing an empty array below.
			Assert.True(Engine.RunUntil(() => CreepAbilities2Tests.Creeps("n_small_creep").Length > 0, 200), "no creep came");
			return CreepAbilities2Tests.Creeps("n_small_creep")[0];
		}

		[Fact]
		public void AHitCreepsHealthBarShowsItsHealthFractionForItsSecondsThenHides()
		{
			BaseEnemyEntity creep = FirstSmallCreep();
			// Read before any hit, this is the full-health width that every later scale is
			// compared with.
			float width = Bar(creep, "GreenBar").localScale.x;
			Assert.False(Shown(creep));

			// One off the creep's 4 health leaves 3, so the green bar scales to 3 / 4 = 0.75 of
			// the full width, checked to 4 decimals.
			CreepAbilitiesTests.Hit(creep, -1); // of its 4
			Assert.Equal(3, Field(creep, ModifierFieldTypes.Health));
			Assert.Equal(width * 0.75f, Bar(creep, "GreenBar").localScale.x, 4);
			Assert.True(Shown(creep));
			// The bar shows for 2 s; at 20 frames a second it must hide within 40 frames, with 2
			// to spare.
			Assert.True(Engine.RunUntil(() => !Shown(creep), 2 * 20 + 2), "the bar did not hide");
			Assert.Empty(Errors);
		}

		[Fact]
		public void AnUnchangedHealthLeavesTheBarHiddenDeathHidesItAndTheReusedCreepsBarIsFullAgain()
		{
			BaseEnemyEntity creep = FirstSmallCreep();
			float width = Bar(creep, "GreenBar").localScale.x;
			CreepAbilitiesTests.Hit(creep, -1);
			Assert.True(Engine.RunUntil(() => !Shown(creep), 2 * 20 + 2), "the bar did not hide");

			CreepAbilitiesTests.Hit(creep, 0); // the same 3 of 4: the bar neither shows nor restarts its time
			Assert.False(Shown(creep));
			// From 3 down to 2 of 4, the bar shows again, now at 2 / 4 = 0.5 of the width.
			CreepAbilitiesTests.Hit(creep, -1);
			Assert.Equal(width * 0.5f, Bar(creep, "GreenBar").localScale.x, 4);
			Assert.True(Shown(creep));
			// The last 2 take health to 0: the creep dies and its bar hides without being
			// rescaled, so it still reads 0.5.
			CreepAbilitiesTests.Hit(creep, -2);
			Assert.False(creep.isAlive);
			Assert.False(Shown(creep));
			Assert.Equal(width * 0.5f, Bar(creep, "GreenBar").localScale.x, 4);

			// The dead creep turns inactive within 40 frames, which frees it in the enemy pool.
			Assert.True(Engine.RunUntil(() => !creep.isActive, 40), "the dead creep did not leave");
			// The pool hands back this same instance for the next small creep, so the checks below
			// are on the reused creep.
			Assert.Same(creep, WavesManager.Instance.EnemyPool.GetFreeObject(e => e.creepType == "n_small_creep", "n_small_creep"));
			// Activation restores the full width and keeps the bar hidden until a hit changes the
			// health.
			creep.Activate();
			Assert.Equal(width, Bar(creep, "GreenBar").localScale.x);
			Assert.False(Shown(creep));
			Assert.Empty(Errors);
		}

		static float Speed(GameEntity entity)
		{
			return Field(entity, ModifierFieldTypes.Speed);
		}

		/// <summary>
		/// Level01 from the start with the frost zone spell in the profile's spell deck (as DeckBarTests
		/// does), played once the bar takes input; its spells' bar.
		/// </summary>
		static SessionDeckUIPanelController FrostZoneInDeck()
		{
			DeckBarTests.LoadL1WithSpell(Cards.Frost_magic);
			DeckBarTests.Play();
			SessionDeckUIPanelController spells = DeckBarTests.Bar(CardCategories.Magic);
			return spells;
		}

		[Fact]
		public void AFrostZoneCastAtACreepSlowsTheCreepsInsideItWhileTheyAreInItAndNotThoseOutside()
		{
			SessionDeckUIPanelController spells = FrostZoneInDeck();
			WavesManager.Instance.CallNextWave();
			// Active, living creeps sorted by x, largest first; rebuilt on each call, as creeps
			// move and die.
			Func<BaseEnemyEntity[]> creeps = () => WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).OrderByDescending(c => c.info.transform.position.x).ToArray();
			Assert.True(Engine.RunUntil(() => creeps().Length >= 3, 400), "the creeps did not come");
			BaseEnemyEntity first = creeps()[0];
			float speed = Speed(first);

			UICamera.Click(spells.DeckCards.First(c => c.cardItem.Key == Cards.Frost_magic).gameObject);
			// Clicking the chosen card and then the creep casts the zone at it, moving the play
			// state to ApplyMagic.
			UICamera.Click(first.gameObject);
			Assert.Equal(GamePlayStates.ApplyMagic, GameManager.Instance.currentPlayState);
			// Single fails the test if the cast made no zone or more than one.
			BaseMagicEntity zone = MapManager.Instance.MagicPool.BusyObjects.Single();
			Assert.IsType<ZoneMagicShooter>(zone.shooter);
			Vector3 center = zone.info.transform.position;
			// The test's own measure of inside: nearer than 100 units to the zone's centre.
			Func<BaseEnemyEntity, bool> inside = c => Vector3.Distance(c.info.transform.position, center) < 100;
			// Within 5 frames the creep under the cast is slowed to exactly half its speed.
			Assert.True(Engine.RunUntil(() => Speed(first) < speed, 5), "the creep in the zone was not slowed");
			Assert.Equal(speed * 0.5f, Speed(first), 3);
			// Creeps beyond 100 units keep their speed unchanged.
			Assert.All(creeps().Where(c => !inside(c)), c => Assert.Equal(speed, Speed(c)));

			// Walking on, the creep leaves the 100-unit circle within 100 frames; one more frame
			// passes before its speed must equal the one read before the cast.
			Assert.True(Engine.RunUntil(() => !inside(first), 100), "the creep did not leave the zone");
			Engine.Frame();
			Assert.Equal(speed, Speed(first));
			Assert.Empty(Errors);
		}

		/// <summary>The walking creeps, the one furthest along first.</summary>
		static BaseEnemyEntity[] Walking()
		{
			return WavesManager.Instance.EnemyPool.BusyObjects.Where(c => c.isActive && c.isAlive).OrderByDescending(c => c.info.transform.position.x).ToArray();
		}

		/// <summary>The frost zone's card clicked, then the creep: the zone cast at it.</summary>
		static BaseMagicEntity CastFrostZone(SessionDeckUIPanelController spells, BaseEnemyEntity creep)
		{
			UICamera.Click(spells.DeckCards.First(c => c.cardItem.Key == Cards.Frost_magic).gameObject);
			UICamera.Click(creep.gameObject);
			// Only the magic entity whose object is active counts; Single fails if the cast made
			// none or several.
			return MapManager.Instance.MagicPool.BusyObjects.Single(m => m.gameObject.activeSelf);
		}

		[Fact]
		public void AFrostZoneEndsAfterItsLifetimeFreeingTheCreepsStillInside()
		{
			SessionDeckUIPanelController spells = FrostZoneInDeck();
			WavesManager.Instance.DifficultyCoef = 10;
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => Walking().Length >= 3, 400), "the creeps did not come");
			// The leading creep's unslowed speed stands for every creep's, as the last check
			// compares all of them with it.
			float speed = Speed(Walking()[0]);
			// Cast at the third creep in x order, so the zone can catch it and its neighbours; at
			// least two must slow within 40 frames.
			BaseMagicEntity zone = CastFrostZone(spells, Walking()[2]);
			Assert.True(Engine.RunUntil(() => Walking().Count(c => Speed(c) < speed) >= 2, 40), "no creeps slowed");
			// RunUntil must return false: through 3 * 20 - 5 = 55 frames the zone stays active, so
			// it does not end early.
			Assert.False(Engine.RunUntil(() => !zone.gameObject.activeSelf, 3 * 20 - 5), "the zone ended before its 3 s");
			// A creep still slowed here shows that the end below frees creeps that are still
			// inside, not only ones that walked out.
			Assert.True(Walking().Any(c => Speed(c) < speed), "no creep inside at the end");
			// Within 10 more frames, past the 3 s, the zone's object turns off.
			Assert.True(Engine.RunUntil(() => !zone.gameObject.activeSelf, 10), "the zone did not end after its 3 s");
			Assert.All(Walking(), c => Assert.Equal(speed, Speed(c)));
			Assert.Empty(Errors);
		}

		/// <summary>
		/// Level01 from the start with its first wave a demon portal and its second a demon totem (in
		/// memory only), an arrow tower at t_0_0 next to the start where both stand, and the first
		/// wave called: the portal.
		/// </summary>
		static BaseEnemyEntity PortalBesideATower(out BaseTowerEntity tower)
		{
			StartTests.Boot();
			LevelSessionTests.HintsSeen();
			LevelStatistic level = ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal);
			// The level statistic's waves are edited in place, so the change holds only for this
			// profile in memory; each of the first two waves gets one creep.
			level.LevelSL.waves.OrderedWaves[0].enemyType = "n_demon_portal";
			level.LevelSL.waves.OrderedWaves[0].count = 1;
			level.LevelSL.waves.OrderedWaves[1].enemyType = "n_demon_totem";
			level.LevelSL.waves.OrderedWaves[1].count = 1;
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(level);
			// LoadLevel runs over frames; the test waits up to 200 for the GameManager to exist
			// and reach Ready.
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			// Placed before Start, the tower already stands when the portal appears beside it.
			tower = MapManager.Instance.PlaceTower(new Card { Key = Cards.Shoot_tower, EvolLevel = 1 }, GameObject.Find("t_0_0").GetComponent<FieldTileEntity>());
			GameManager.Instance.SetState(GameStates.Start);
			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => CreepAbilities2Tests.Creeps("n_demon_portal").Length > 0, 200), "no portal came");
			return CreepAbilities2Tests.Creeps("n_demon_portal")[0];
		}

		[Fact]
		public void ADemonPortalIsNeverShotAndDiesWhenItsDemonTotemDies()
		{
			BaseTowerEntity tower;
			BaseEnemyEntity portal = PortalBesideATower(out tower);
			Assert.IsType<PortalEnemyEntity>(portal);
			Assert.True(portal.isPortalTotem);
			Assert.False(portal.isAbleToCapturePrime);
			// Over 60 frames next to the tower the portal's health never falls below its 10, so no
			// shot reached it.
			Assert.False(Engine.RunUntil(() => Field(portal, ModifierFieldTypes.Health) < 10, 60), "the portal was shot");
			// Nor is it among the shooter's targets.
			Assert.DoesNotContain(portal, tower.shooter.enemiesToShoot);

			WavesManager.Instance.CallNextWave();
			Assert.True(Engine.RunUntil(() => CreepAbilities2Tests.Creeps("n_demon_totem").Length > 0, 200), "no totem came");
			BaseEnemyEntity totem = CreepAbilities2Tests.Creeps("n_demon_totem")[0];
			// The arrow tower kills the totem within 60 frames of its coming.
			Assert.True(Engine.RunUntil(() => !totem.isAlive, 60), "the tower did not kill the totem");
			// The portal dies at once with its totem, its health still the full 10, so it died
			// without damage.
			Assert.False(portal.isAlive);
			Assert.Equal(10, Field(portal, ModifierFieldTypes.Health));
			Assert.Empty(Errors);
		}
	}
}
