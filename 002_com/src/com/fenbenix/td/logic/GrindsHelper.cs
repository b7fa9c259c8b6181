/*
 * Builds randomized grind levels for a profile. For each grind it picks a map that the profile's
 * other grinds don't use, rolls starting gold and health, and rewrites the map's tiles into
 * totems, runes, build tiles, grass and desert. It then generates creep waves whose strength
 * follows the start gold plus the rewards of earlier waves. TryGenerateGrinds and GenerateGrind
 * fill the profile's Grinds collection through the GenerateGrindLevelSL overloads, which call
 * GenerateDescriptionPattern, GenerateGrindMapSL and GenerateGrindWavesSL in that order. Wave
 * generation calls CreateRandomWave once per wave, passing running gold, per-creep wave lengths
 * and the static _prevRolledCreep, which every call shares, from one wave to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.level;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.xml;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.logic
{
    public static class GrindsHelper
    {
        /// <summary>
        /// Orders creep entities by ascending creepHPS; both arguments must be GameEntitySL, or the
        /// casts throw.
        /// </summary>
        public class CreepHPSComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                var xHPS = ((GameEntitySL)x).creepHPS;
                var yHPS = ((GameEntitySL)y).creepHPS;
                // Equal HPS values compare as 0, so the sort may leave such creeps in any order
                // relative to each other.
                if (xHPS == yHPS) return 0;
                return (xHPS > yHPS) ? 1 : -1;
            }
        }

        /// <summary>
        /// Number of grind index slots; indexes run from 1 to INDEX_COUNT inclusive and are handed
        /// out so that grinds in one profile get different ones.
        /// </summary>
        public const int INDEX_COUNT = 4;

        // Used for trying to avoid repeated creeps in the wave
        private static RollEntity _prevRolledCreep;

        /// <summary>
        /// Fills in a generated level for every grind that has none yet and leaves grinds that
        /// already hold a LevelSL unchanged; each new level is chosen against the maps and indexes
        /// of the grinds generated before it, including ones filled earlier in this loop.
        /// </summary>
        public static void UpdateGrindsLevelSL(Profile profile)
        {
            foreach (var grind in profile.Grinds.Values)
            {
                if (grind.LevelSL != null) continue;
                GenerateGrindLevelSL(grind, profile);
            }
        }

        /// <summary>
        /// Creates or regenerates the grind for one random mode; non-random modes return without
        /// touching the profile.
        /// </summary>
        public static void GenerateGrind(string levelKey, GameModes mode, Profile profile)
        {
            if (!mode.IsRandom()) return;

            var levelStat = profile.GetLevelStatistic(levelKey, mode);
            if (levelStat == null)
            {
                // No statistic exists yet for this level and mode, so a completed one is created
                // and given a level, and only then is it added to Grinds under its mode.
                levelStat = new LevelStatistic()
                {
                    LevelKey = levelKey,
                    Mode = mode,
                    Status = LevelStatistic.LEVEL_STATUS_COMPLETE
                };

                GenerateGrindLevelSL(levelStat, profile);

                profile.Grinds.Add(levelStat.Mode, levelStat);
            }
            else
            {
                // An existing statistic is pointed at levelKey, marked complete and given a fresh
                // level; if it is among the profile's grinds, its old map and index count as used
                // while the new ones are chosen.
                levelStat.LevelKey = levelKey;
                levelStat.Status = LevelStatistic.LEVEL_STATUS_COMPLETE;

                GenerateGrindLevelSL(levelStat, profile);
            }
        }

        // Returns true if changed
        public static bool TryGenerateGrinds(LevelStatistic ls, Profile profile)
        {
            var grinds = profile.Grinds;
            
            int satellites = ls.LevelSL.satellites;

            bool changed = false;

            // Exactly one satellite replaces all grinds with a fresh easy, medium and hard set;
            // any other satellite count just clears the grinds, and reports a change only when
            // some were present.
            if (satellites == 1)
            {
                // Starting index in 1..INDEX_COUNT, because the int overload of Range excludes its
                // upper bound; for example, 3 gives easy 3, medium 4 and hard 1 after the wrap
                // below.
                var index = UnityEngine.Random.Range(0, INDEX_COUNT) + 1;

                // Collects the map key of each grind as it is made and is passed to the next
                // generation as its ignore list, so each grind avoids the maps of the ones before
                // it.
                var all_maps = new List<string>();

                // Existing grinds are dropped before the three new ones are added under their
                // modes.
                grinds.Clear();

                var ls_easy = new LevelStatistic()
                {
                    LevelKey = ls.LevelKey,
                    Mode = GameModes.RandomEasy,
                    Status = LevelStatistic.LEVEL_STATUS_COMPLETE
                };
                ls_easy.LevelSL = GenerateGrindLevelSL(ls.LevelKey, GameModes.RandomEasy, all_maps);
                ls_easy.LevelSL.index = index;
                grinds.Add(GameModes.RandomEasy, ls_easy);
                // The key is found through the generated level's scene name, the same way
                // GenerateGrindLevelSL(grind, profile) collects used maps.
                all_maps.Add(ResourceManager.Instance.RandomLevels.GetMapWithScene(ls_easy.LevelSL.sceneName).key);

                var ls_medium = new LevelStatistic()
                {
                    LevelKey = ls.LevelKey,
                    Mode = GameModes.RandomMedium,
                    Status = LevelStatistic.LEVEL_STATUS_COMPLETE
                };
                ls_medium.LevelSL = GenerateGrindLevelSL(ls.LevelKey, GameModes.RandomMedium, all_maps);
                // Advances the index and wraps past INDEX_COUNT back to 1, which keeps the three
                // indexes distinct.
                index = (index + 1 > GrindsHelper.INDEX_COUNT) ? 1 : (index + 1);
                ls_medium.LevelSL.index = index;
                grinds.Add(GameModes.RandomMedium, ls_medium);
                all_maps.Add(ResourceManager.Instance.RandomLevels.GetMapWithScene(ls_medium.LevelSL.sceneName).key);

                var ls_hard = new LevelStatistic()
                {
                    LevelKey = ls.LevelKey,
                    Mode = GameModes.RandomHard,
                    Status = LevelStatistic.LEVEL_STATUS_COMPLETE
                };
                ls_hard.LevelSL = GenerateGrindLevelSL(ls.LevelKey, GameModes.RandomHard, all_maps);
                index = (index + 1 > GrindsHelper.INDEX_COUNT) ? 1 : (index + 1);
                ls_hard.LevelSL.index = index;
                grinds.Add(GameModes.RandomHard, ls_hard);
                all_maps.Add(ResourceManager.Instance.RandomLevels.GetMapWithScene(ls_hard.LevelSL.sceneName).key);

                changed = true;
            }
            else if (grinds.Count > 0)
            {
                // Grinds only exist for a single satellite, so any left from before are removed.
                grinds.Clear();
                changed = true;
            }

            return changed;
        }
        
        public static void GenerateGrindLevelSL(
            LevelStatistic grind,
            Profile profile)
        {
            // iterating over all grinds collecting used maps & indexes

            var used_maps = new List<string>();
            // Starts with every index from 1 to INDEX_COUNT and strikes out each one already held
            // by a generated grind; for example, with grinds at 1 and 3, the new grind draws from
            // 2 and 4.
            var indexes = new List<int>(INDEX_COUNT);
            for (int i = 1; i <= INDEX_COUNT; i++) indexes.Add(i);

            foreach (var ls in profile.Grinds.Values)
            {
                // Grinds with no level yet hold neither a map nor an index.
                if (ls.LevelSL == null) continue;

                indexes.Remove(ls.LevelSL.index);

                var map = ResourceManager.Instance.RandomLevels.GetMapWithScene(ls.LevelSL.sceneName);
                // A scene with no matching random map is skipped rather than added as a null key.
                if (map != null)
                {
                    used_maps.Add(map.key);
                }
            }

            // Replaces any existing level of this grind; its own previous map is among the ignored
            // ones when the grind is itself in profile.Grinds.
            grind.LevelSL = GenerateGrindLevelSL(grind.LevelKey, grind.Mode, used_maps);
            // The index is drawn at random from the free ones and overwrites the default of 1 set
            // by the generator.
            grind.LevelSL.index = indexes[UnityEngine.Random.Range(0, indexes.Count)];
        }

        /// <summary>
        /// Builds a complete level for one random level key and mode: it copies the fixed settings,
        /// rolls gold and health, and picks a map outside ignoreMaps, then derives the description,
        /// the tile diff and the waves from that map. Returns null when the chosen map key has no
        /// random map entry.
        /// </summary>
        public static LevelSL GenerateGrindLevelSL(
            string levelName,
            GameModes mode,
            IList<string> ignoreMaps)
        {
            var randomLevel = ResourceManager.Instance.Randoms.GetLevel(levelName, mode);

            IList<string> maps_with_modifier;
            // A null or empty ignore list uses the level's own map list directly; otherwise a
            // filtered copy is built, so the level's list is never altered.
            if (ignoreMaps?.Count > 0)
            {
                maps_with_modifier = new List<string>();
                foreach (var id in randomLevel.randomMaps)
                {
                    if (!ignoreMaps.Contains(id))
                    {
                        maps_with_modifier.Add(id);
                    }
                }
            }
            else
            {
                maps_with_modifier = randomLevel.randomMaps;
            }

            LevelSL levelSL = new LevelSL();
            levelSL.key = randomLevel.key;
            levelSL.mode = randomLevel.mode;
            levelSL.reward = randomLevel.reward;
            // Name and description are placeholders here; GenerateDescriptionPattern overwrites
            // both with localization keys.
            levelSL.name = randomLevel.name;
            levelSL.description = randomLevel.description;
            levelSL.featuredAchieves = randomLevel.featuredAchieves;

            // Gold and health must be set before GenerateGrindMapSL and GenerateGrindWavesSL run,
            // because the gold and lives modifier fields and the first wave budget are scaled from
            // them.
            levelSL.gold = UnityEngine.Random.Range(randomLevel.start_gold_min, randomLevel.start_gold_max);
            levelSL.health = UnityEngine.Random.Range(randomLevel.start_health_min, randomLevel.start_health_max);
            // Default index; GenerateGrindLevelSL(grind, profile) and TryGenerateGrinds replace
            // it.
            levelSL.index = 1;
            levelSL.difficultyCoef = randomLevel.difficultyCoef;

            // Each remaining map has an equal chance of being picked.
            string map_key = maps_with_modifier[UnityEngine.Random.Range(0, maps_with_modifier.Count)];
            RandomMapSL mapSL = ResourceManager.Instance.RandomLevels.GetMapWithKey(map_key);
            if (mapSL == null)
            {
                Logger.LogWarning("No random map with key: " + map_key);
                return null;
            }
            levelSL.mapFile = mapSL.mapFile;
            levelSL.sceneName = mapSL.sceneName;

            GenerateDescriptionPattern(levelSL, mapSL, mode);
            levelSL.grindMap = GenerateGrindMapSL(mapSL, levelSL);
            levelSL.waves = GenerateGrindWavesSL(randomLevel, mapSL, levelSL);

            return levelSL;
        }

        /// <summary>
        /// Picks the map pattern for the level's text and stores localization keys built from that
        /// pattern.
        /// </summary>
        private static void GenerateDescriptionPattern(
            LevelSL levelSl,
            RandomMapSL randomMap,
            GameModes mode)
        {
            MapPatterns pattern;
            switch (randomMap.mapPattern)
            {
                // Health and Prime maps each have two text variants chosen 50/50: Range(0, 10)
                // yields 0..9, and five of those ten values are below 5.
                case MapPatterns.Health:
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        pattern = MapPatterns.Health1;
                    }
                    else
                    {
                        pattern = MapPatterns.Health2;
                    }
                    break;
                case MapPatterns.Prime:
                    if (UnityEngine.Random.Range(0, 10) < 5)
                    {
                        pattern = MapPatterns.Prime1;
                    }
                    else
                    {
                        pattern = MapPatterns.Prime2;
                    }
                    break;
                default:
                    pattern = randomMap.mapPattern;
                    break;
            }

            // Keys use the upper-cased enum name; for example, pattern Prime2 gives
            // "#LEVEL_GRIND_NAME_PRIME2".
            levelSl.description = "#LEVEL_GRIND_DESCRIPTION_" + pattern.ToString().ToUpper();
            levelSl.name = "#LEVEL_GRIND_NAME_" + pattern.ToString().ToUpper();
            levelSl.mapPattern = pattern;
        }

        /// <summary>
        /// Loads the map file and returns a diff holding only the tiles it rewrites. Totems and
        /// runes are placed first, then build tiles, and every other candidate tile becomes grass
        /// or desert. It also sets an optional gold and lives modifier and a camera angle. Tiles
        /// are changed in place on the freshly loaded map.
        /// </summary>
        private static DiffMapSL GenerateGrindMapSL(RandomMapSL randomMapSL, LevelSL levelSL)
        {
            var map = XMLMapLoader.LoadMapFile(randomMapSL.mapFile, false, false, null);

            DiffMapSL diffMap = new DiffMapSL();
            diffMap.mapFile = randomMapSL.mapFile;

            // Pools of candidate tiles. The grass pool takes all seven editable kinds, so every
            // totem or rune candidate is also in it; picked tiles are removed from it, so no tile
            // is placed twice.
            var updatedTiles = new List<TileSL>();
            var availableGrassTiles = new List<TileSL>();
            var availableTotemTiles = new List<TileSL>();
            var availableRuneTiles = new List<TileSL>();

            foreach (var tile in map.OrderedTiles)
            {
                if ((tile.gid == (uint) GridObjectSpriteType.BuildTile)
                    || (tile.gid == (uint) GridObjectSpriteType.Grass)
                    || (tile.gid == (uint) GridObjectSpriteType.Rune)
                    || (tile.gid == (uint) GridObjectSpriteType.Totem)
                    || (tile.gid == (uint) GridObjectSpriteType.RoadRoadTransition)
                    || (tile.gid == (uint)GridObjectSpriteType.RunewithEnchantment)
                    || (tile.gid == (uint)GridObjectSpriteType.GrassWithTotemPlacement)
                    )
                {
                    availableGrassTiles.Add(tile);
                }

                // Totem candidates are plain totem spots, enchanted runes and grass marked for
                // totems.
                if ((tile.gid == (uint)GridObjectSpriteType.Totem)
                    || (tile.gid == (uint)GridObjectSpriteType.RunewithEnchantment)
                    || (tile.gid == (uint) GridObjectSpriteType.GrassWithTotemPlacement)
                    )
                {
                    availableTotemTiles.Add(tile);
                }

                // Rune candidates are rune spots and road transitions.
                if ((tile.gid == (uint)GridObjectSpriteType.Rune)
                    || (tile.gid == (uint)GridObjectSpriteType.RoadRoadTransition))
                {
                    availableRuneTiles.Add(tile);
                }
            }

            RandomRangeSL totemsRange = randomMapSL.GetRandomItemWithName(GameEntityTypes.Totems);
            if (totemsRange != null)
            {
                var initialTotemTilePlacements = new List<TileSL>();
                // Number rolled from the range; if fewer candidates exist, the loop stops early
                // and fewer totems are placed.
                int totemsCount = totemsRange.GetIntRandomValue();
                Logger.LogInfo("Dropped totems count: " + totemsCount);
                for (int i = 0; i < totemsCount; i++)
                {
                    if (availableTotemTiles.Count > 0)
                    {
                        int tileIndex = UnityEngine.Random.Range(0, availableTotemTiles.Count);
                        initialTotemTilePlacements.Add(availableTotemTiles[tileIndex]);
                        // Removed from the grass pool too, so the build-tile pass below cannot
                        // overwrite a totem.
                        availableGrassTiles.Remove(availableTotemTiles[tileIndex]);
                        availableTotemTiles.RemoveAt(tileIndex);
                    }
                    else
                    {
                        break;
                    }
                }

                foreach (var tile in initialTotemTilePlacements)
                {
                    // A Totem tile keeps grass under the totem; enchanted rune tiles and
                    // totem-placement grass tiles become build tiles.
                    tile.gid = (tile.gid == (uint) GridObjectSpriteType.Totem)
                        ? (uint) GridObjectSpriteType.Grass
                        : (uint) GridObjectSpriteType.BuildTile;

                    var entity = totemsRange.GetRandomEntity();
                    var mapObject = new MapObjectSL();
                    mapObject.name = entity.name;
                    mapObject.objectType = MapObjectTypes.Totem;
                    // Each placed tile holds exactly this one object, which replaces any objects
                    // it was loaded with.
                    tile.mapObjects = new MapObjectSL[] {mapObject};

                    updatedTiles.Add(tile);
                }
            }


            RandomRangeSL runesRange = randomMapSL.GetRandomItemWithName(GameEntityTypes.Runes);
            if (runesRange != null)
            {
                var initialRunesTilePlacement = new List<TileSL>();
                int runesCount = runesRange.GetIntRandomValue();
                Logger.LogInfo("Dropped runes count: " + runesCount);
                for (int i = 0; i < runesCount; i++)
                {
                    if (availableRuneTiles.Count > 0)
                    {
                        int tileIndex = UnityEngine.Random.Range(0, availableRuneTiles.Count);
                        initialRunesTilePlacement.Add(availableRuneTiles[tileIndex]);
                        availableGrassTiles.Remove(availableRuneTiles[tileIndex]);
                        availableRuneTiles.RemoveAt(tileIndex);
                    }
                    else
                    {
                        break;
                    }
                }

                foreach (var tile in initialRunesTilePlacement)
                {

                    // A road transition becomes grass under the rune, and a plain rune tile
                    // becomes a build tile.
                    tile.gid = (tile.gid == (uint)GridObjectSpriteType.RoadRoadTransition)
                        ? (uint)GridObjectSpriteType.Grass 
                        : (uint)GridObjectSpriteType.BuildTile;

                    var entity = runesRange.GetRandomEntity();
                    var mapObject = new MapObjectSL();
                    mapObject.name = entity.name;
                    mapObject.objectType = MapObjectTypes.Rune;
                    tile.mapObjects = new MapObjectSL[] { mapObject };

                    updatedTiles.Add(tile);
                }
            }

            // Build tiles are picked and leftovers rewritten only when the map defines a tile
            // range; otherwise the tiles left in the grass pool stay out of the diff.
            RandomRangeSL tilesRange = randomMapSL.GetRandomItemWithName(GameEntityTypes.Tile);
            if (tilesRange != null)
            {
                int tilesCount = tilesRange.GetIntRandomValue();
                Logger.LogInfo("Dropped build tiles count: " + tilesCount);
                for (int i = 0; i < tilesCount; i++)
                {
                    if (availableGrassTiles.Count > 0)
                    {
                        int tileIndex = UnityEngine.Random.Range(0, availableGrassTiles.Count);
                        var selectedTile = availableGrassTiles[tileIndex];
                        // Chosen tiles are emptied of objects; Grass, Totem, and road transitions
                        // on maps without a static path turn into grass, and all the rest turn
                        // into build tiles.
                        selectedTile.mapObjects = new MapObjectSL[0];
                        if ((selectedTile.gid == (uint) GridObjectSpriteType.Grass)
                            || (selectedTile.gid == (uint) GridObjectSpriteType.Totem)
                            ||((selectedTile.gid == (uint)GridObjectSpriteType.RoadRoadTransition) && !map.isStaticPath))
                        {
                            selectedTile.gid = (uint) GridObjectSpriteType.Grass;
                        }
                        else
                        {
                            selectedTile.gid = (uint)GridObjectSpriteType.BuildTile;
                        }

                        updatedTiles.Add(selectedTile); 
                        // RemoveAt with the same index drops exactly the chosen tile from the
                        // pool.
                        availableGrassTiles.RemoveAt(tileIndex);
                    }
                    else
                    {
                        break;
                    }
                }

                // Every candidate not chosen above is cleared: totem spots, and road transitions
                // on maps without a static path, become grass, and all others become desert.
                foreach (var tile in availableGrassTiles)
                {
                    tile.mapObjects = new MapObjectSL[0];

                    if ((tile.gid == (uint)GridObjectSpriteType.Totem)
                        || ((tile.gid == (uint)GridObjectSpriteType.RoadRoadTransition) && !map.isStaticPath))
                    {
                        tile.gid = (uint)GridObjectSpriteType.Grass;
                    }
                    else
                    {
                        tile.gid = (uint)GridObjectSpriteType.Desert;
                    }
                    
                    updatedTiles.Add(tile);
                }
            }

            // Only rewritten tiles go into the diff.
            diffMap.grindTiles = updatedTiles.ToArray();

            RandomRangeSL primeDifficultyCoef = randomMapSL.GetRandomItemWithName(GameEntityTypes.Prime);
            RandomRangeSL livesDifficultyCoef = randomMapSL.GetRandomItemWithName(GameEntityTypes.Lives);
            // The modifier needs both ranges; each rolled coefficient scales the level's own start
            // value, so a prime coefficient of 0.5 with 200 gold gives a gold field of 100.
            if ((primeDifficultyCoef != null) && (livesDifficultyCoef != null))
            {
                Modifier modifier = new Modifier();

                ModifierField primeField = new ModifierField();
                primeField.modType = ModifierFieldTypes.Gold;
                primeField.modValue = primeDifficultyCoef.GetFloatRandomValue()*levelSL.gold;
                primeField.isApplyToDefault = false;
                primeField.valueType.type = ModifierValueTypes.isRealValue;
                modifier.AddField(primeField);

                ModifierField livesField = new ModifierField();
                livesField.isApplyToDefault = false;
                livesField.valueType.type = ModifierValueTypes.isRealValue;
                livesField.modType = ModifierFieldTypes.Lives;
                livesField.modValue = livesDifficultyCoef.GetFloatRandomValue()*levelSL.health;

                modifier.AddField(livesField);

                // The diff stores a deep copy of the modifier wrapped in ModifierSL.
                diffMap.modifier = new ModifierSL(modifier.DeepCopy());
            }

            RandomRangeSL cameraRotationRange = randomMapSL.GetRandomItemWithName(Constants.CAMERA_ROTATION);
            if (cameraRotationRange != null)
            {
                float cameraRotation = cameraRotationRange.GetFloatRandomValue();
                // The camera settings come from the loaded map, and only their default angle is
                // replaced with the rolled rotation.
                diffMap.mainCamera = map.mainCamera;
                diffMap.mainCamera.controller.defaultAngle = cameraRotation;
            }

            return diffMap;
        }

        /// <summary>
        /// Builds the wave list. It rolls the creep pool and sorts it by HPS, then creates each
        /// wave in turn with a budget that grows by the gold rewards of earlier waves. Finally it
        /// records the distinct creep icons on the level.
        /// </summary>
        private static Waves GenerateGrindWavesSL(
            RandomSL randomLevel,
            RandomMapSL randomMap,
            LevelSL result)
        {
            var wave = new Waves();

            wave.ways = randomMap.ways;

            // Passed to CreateRandomWave as its DPS-to-HPS coefficient.
            var ltCoef = 1.25f;

            // Reset for each level, so the repeat check in CreateRandomWave only compares waves of
            // this level.
            _prevRolledCreep = new RollEntity(null, null, null);

            // rolling first creeps for waves
            var ids = new ArrayList();
            // Minor and major creep groups are rolled separately and joined into one list of creep
            // names.
            ids.AddRange(RollCreeps(randomLevel.creeps_minor, randomLevel.creeps_minor_count, ResourceManager.Instance.Creeps));
            ids.AddRange(RollCreeps(randomLevel.creeps_major, randomLevel.creeps_major_count, ResourceManager.Instance.Creeps));

            var lengths = new Dictionary<string, int>();

            var creeps = new ArrayList();
            for (int i = 0; i < ids.Count; i++)
            {
                var creepName = (string)ids[i];
                var creep = ResourceManager.Instance.Creeps.GetEntityWithName(creepName);
                creeps.Add(creep);
                // Seeds each creep's wave length with its group's start count; GetNextCreepCount
                // advances it each time that creep is used.
                lengths.Add(creepName, randomLevel.GetCountStart(creep.groups));
            }

            // sorting by hps seems to be better when hp increment level is very high
            creeps.Sort(new CreepHPSComparer());

            var r = new Random();

            // System.Random.Next excludes its upper bound, so a min of 10 and a max of 15 give 10
            // to 14 waves.
            var wavesCount = r.Next(randomLevel.waves_count_min, randomLevel.waves_count_max);
            wave.wavesCount = wavesCount;
            wave.OrderedWaves = new Wave[wavesCount];

            // Running gold starts at the level's start gold and is raised by each wave's reward,
            // so later waves get a larger budget.
            float gold = result.gold;
            // Damage per second bought by one gold; the defaults give 6 / 30 = 0.2.
            var goldBase = GlobalPreferences.Instance.GetValue("referenceTowerDPS", "6").ToFloat() /
                           GlobalPreferences.Instance.GetValue("referenceTowerCost", "30").ToFloat();

            // The first wave waits a fixed 3 seconds.
            var spawnDelay = 3.0f;

            for (int iWave = 0; iWave < wavesCount; iWave++)
            {
                var currWave = CreateRandomWave(gold, creeps, randomMap.topology_coef, randomLevel.progress_coef, ltCoef, iWave, goldBase, r, randomLevel, randomMap, lengths);
                
                currWave.waveDelay = spawnDelay;
                wave.OrderedWaves[iWave] = currWave;

                gold += currWave.RewardGold;

                // Delay for the next wave, taken from this one: speed_coef times the creep's
                // effective speed, plus spawn count times spawn interval; for example, 2 * 5 + 10
                // * 1.5 = 25.
                spawnDelay = randomMap.speed_coef * currWave.waveCreep.creepEffectiveSpeed + currWave.count * currWave.spawnTimer;

                // An included wave's delay is set to a fixed 2 seconds.
                if (currWave.includedWaves != null)
                {
                    // HACK: Added in order to get wave delay for spawned mages
                    var deltaDelay = 2.0f;
                    if (deltaDelay < 0)
                        deltaDelay = 0;

                    currWave.includedWaves[0].waveDelay = deltaDelay;
                }
            }

            // Icons rather than names are collected, and the set drops repeats, so creeps that
            // share an icon appear once.
            var uniqueCreeps = new HashSet<string>();

            foreach (var currWave in wave.OrderedWaves)
            {
                uniqueCreeps.Add(ResourceManager.Instance.Creeps.GetEntityWithName(currWave.enemyType).defaultIcon);

                if ((currWave.includedWaves != null) && (currWave.includedWaves.Length > 0))
                {
                    foreach (var includedWave in currWave.includedWaves)
                    {
                        uniqueCreeps.Add(ResourceManager.Instance.Creeps.GetEntityWithName(includedWave.enemyType).defaultIcon);
                    }
                }
            }

            result.uniqueWaveIcons = uniqueCreeps.ToArray();

            return wave;
        }

        /// <summary>
        /// Picks the creep, optional ability and optional included creep for one wave, and sets the
        /// wave's size and spawn interval. The HP-per-second budget grows with gold. A candidate
        /// fits when spawning it every spawnTimeMin to spawnTimeMax seconds can match that budget;
        /// if none fits, the closest candidate is used.
        /// </summary>
        private static Wave CreateRandomWave(
            float gold,
            ArrayList creeps,
            float topologyCoef,
            float progressCoef,
            float dpsToHpsCoef,
            int waveIndex,
            float goldBase,
            Random r,
            RandomSL randomLevel,
            RandomMapSL randomMap,
            Dictionary<string, int> waveLengthByCreep
            )
        {
            // For example, 100 gold * 1.25 * 0.2, with both remaining coefficients at 1, gives a
            // target of 25 HP per second.
            float totalHPS = gold * dpsToHpsCoef * goldBase * progressCoef * topologyCoef;

            // ability_chance and included_wave_chance are percentages; an included creep is only
            // tried when the ability roll failed, so a wave never gets both.
            bool abilityChance = (r.NextDouble() <= randomLevel.ability_chance / 100.0f);
            bool includedWaveChance = (!abilityChance && r.NextDouble() <= randomLevel.included_wave_chance / 100.0f);

            // Until a fit is chosen, spawnTimer holds the smallest distance so far between the
            // budget and a non-fitting candidate's HPS range, and maxDiff holds that candidate.
            float spawnTimer = -1;
            GameEntitySL creep, included_creep;
            AbilitySL ability;

            RollEntity maxDiff = new RollEntity(null, null, null);

            var rollUp = new ArrayList();

            for (int i = 0; i < creeps.Count; ++i)
            {
                GameEntitySL c = (GameEntitySL)creeps[i];

                // Spawning one creep every t seconds yields creepHPS / t HP per second, so the
                // slowest spawn gives the lower bound; for example, creepHPS 30 with spawn times
                // 1..3 gives 10..30, and a budget of 20 fits.
                float wavesMinHPS = c.creepHPS / c.randomRules.spawnTimeMax;

                float wavesMaxHPS = c.creepHPS / c.randomRules.spawnTimeMin;

                if (totalHPS >= wavesMinHPS && totalHPS <= wavesMaxHPS)
                {
                    rollUp.Add(new RollEntity(c, null, null));
                }
                else if
                    (maxDiff.creep == null
                     ||
                     spawnTimer > Math.Min(Math.Abs(totalHPS - wavesMinHPS),
                         Math.Abs(totalHPS - wavesMaxHPS)))
                {
                    maxDiff.creep = c;
                    maxDiff.ability = null;
                    maxDiff.included_creep = null;
                    spawnTimer = Math.Min(Math.Abs(totalHPS - wavesMinHPS), Math.Abs(totalHPS - wavesMaxHPS));
                }

                if (abilityChance)
                {
                    for (int j = 0; j < randomLevel.abilities.Length; j++)
                    {
                        var ab = randomLevel.abilities[j];

                        // An ability raises the creep's effective HPS by hps_percent; for example,
                        // 20 multiplies both bounds by 1.2.
                        wavesMinHPS = (1 + ab.hps_percent / 100.0f) * (c.creepHPS / c.randomRules.spawnTimeMax);

                        wavesMaxHPS = (1 + ab.hps_percent / 100.0f) * (c.creepHPS / c.randomRules.spawnTimeMin);

                        if (totalHPS >= wavesMinHPS && totalHPS <= wavesMaxHPS)
                        {
                            rollUp.Add(new RollEntity(c, ab, null));
                        }
                        else if
                            (maxDiff.creep == null
                             ||
                             spawnTimer > Math.Min(Math.Abs(totalHPS - wavesMinHPS),
                                 Math.Abs(totalHPS - wavesMaxHPS)))
                        {
                            maxDiff.creep = c;
                            maxDiff.ability = ab;
                            maxDiff.included_creep = null;
                            spawnTimer = Math.Min(Math.Abs(totalHPS - wavesMinHPS), Math.Abs(totalHPS - wavesMaxHPS));
                        }
                    }
                }

                if (includedWaveChance)
                {
                    // Included creeps come from one tier below the main creep, never below tier 0,
                    // and from a group other than the main creep's own.
                    int t = c.tier - 1;
                    if (t < 0)
                    {
                        t = 0;
                    }

                    for (int j = 0; j < randomLevel.creeps_included.Length; ++j)
                    {
                        RandomCreepSL rc = randomLevel.creeps_included[j];
                        if (rc.type == c.groups)
                        {
                            continue;
                        }

                        GameEntitySL ca = ResourceManager.Instance.Creeps.GetEntityWithGroupsAndTier(rc.type, t);

                        if (ca == null)
                        {
                            continue;
                        }

                        // Each spawn then brings both creeps, so their HPS values are summed.
                        wavesMinHPS = (c.creepHPS + ca.creepHPS) / c.randomRules.spawnTimeMax;

                        wavesMaxHPS = (c.creepHPS + ca.creepHPS) / c.randomRules.spawnTimeMin;

                        // HACK: mages should heal
                        if (ca.groups == "mage")
                        {
                            var healerAbility = ca.setting.GetAbilityByType(AbilityTypes.Healer);

                            if (healerAbility != null)
                            {
                                // Mages count as stronger by their heal rate: healthPercent 10
                                // every 2 seconds gives 1 + 0.1 / 2 = 1.05.
                                var healCoef = 1f + healerAbility.settings.healthPercent / 100f / healerAbility.settings.tickDuration;
                                wavesMinHPS *= healCoef;
                                wavesMaxHPS *= healCoef;
                            }
                        }

                        if (totalHPS >= wavesMinHPS && totalHPS <= wavesMaxHPS)
                        {
                            rollUp.Add(new RollEntity(c, null, ca));
                        }
                        else if
                            (maxDiff.creep == null
                             ||
                             spawnTimer > Math.Min(Math.Abs(totalHPS - wavesMinHPS),
                                 Math.Abs(totalHPS - wavesMaxHPS)))
                        {
                            maxDiff.creep = c;
                            maxDiff.ability = null;
                            maxDiff.included_creep = ca;
                            spawnTimer = Math.Min(Math.Abs(totalHPS - wavesMinHPS), Math.Abs(totalHPS - wavesMaxHPS));
                        }
                    }
                }
            }

            // Try to roll differently than previous creep
            if (rollUp.Count > 1)
            {
                // With more than one fit, the first candidate that matches the previous wave's
                // creep, ability type and included creep is removed, so at most one is dropped and
                // a choice always remains.
                for (int i = 0; i < rollUp.Count; ++i)
                {
                    var currCreep = (RollEntity)rollUp[i];
                    if (_prevRolledCreep.creep != null
                        && (_prevRolledCreep.creep.name == currCreep.creep.name))
                    {
                        if (((_prevRolledCreep.ability == null) && (currCreep.ability == null))
                            || (_prevRolledCreep.ability != null && currCreep.ability != null
                                && _prevRolledCreep.ability.settings.abilityType ==
                                currCreep.ability.settings.abilityType))
                        {
                            if ((_prevRolledCreep.included_creep == null) && (currCreep.included_creep == null) ||
                                (_prevRolledCreep.included_creep != null && currCreep.included_creep != null
                                 && _prevRolledCreep.included_creep.name == currCreep.included_creep.name))
                            {
                                rollUp.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }

            if (rollUp.Count > 0)
            {
                // Picks uniformly among the fits; the interval is set so the main creep alone
                // meets the budget, for example 30 / 20 = 1.5 seconds.
                var rand = rollUp[rollUp.Count >= 2 ? r.Next(0, rollUp.Count) : 0] as RollEntity;
                creep = rand.creep;
                ability = rand.ability;
                included_creep = rand.included_creep;
                spawnTimer = creep.creepHPS / totalHPS;
            }
            else
            {
                // No fit: the closest candidate is used, with the shortest spawn interval when the
                // budget exceeds the creep's HPS plus any included creep's HPS, and the longest
                // otherwise.
                creep = maxDiff.creep;
                ability = maxDiff.ability;
                included_creep = maxDiff.included_creep;
                if (maxDiff.creep == null)
                {
                    Logger.LogError("min creep is null");
                }
                if (maxDiff.creep.randomRules == null)
                {
                    Logger.LogError("random rules are null for creep " + maxDiff.creep.name);
                }
                float hps = creep.creepHPS + (included_creep != null ? included_creep.creepHPS : 0);
                if (totalHPS > hps)
                {
                    spawnTimer = maxDiff.creep.randomRules.spawnTimeMin;
                }
                else
                {
                    spawnTimer = maxDiff.creep.randomRules.spawnTimeMax;
                }
            }

            var waysCount = randomMap.ways.Length;
            // A random way from 0 to waysCount - 1.
            var wayIndex = r.Next(waysCount);

            var w = new Wave();
            w.enemyType = creep.name;

            w.way = new WaySL();
            w.way.index = wayIndex;
            // Count is the creep's next wave length times its swarm size; each use advances the
            // length for later waves.
            w.count = GetNextCreepCount(creep, randomLevel, waveLengthByCreep)*creep.randomRules.swarm;
            w.spawnTimer = spawnTimer;
            w.waveCreep = creep;
            w.waveAbility = ability;
            w.swarmCount = creep.randomRules.swarm;

            // Remembered for the repeat check of the next wave in this level.
            _prevRolledCreep.creep = creep;
            _prevRolledCreep.ability = ability;

            if (included_creep != null)
            {
                w.includedWaves = new Wave[1];
                var included = new Wave();
                included.enemyType = included_creep.name;
                included.way = new WaySL();
                included.way.index = wayIndex;
                included.waveCreep = included_creep;

                // HACK: Added reduction in number of mages
                if (included.waveCreep.groups == "mage")
                {
                    // Mages are fewer and slower: the count is divided by the square of the swarm
                    // size and scaled by the coefficient, so 12 / (2 * 2) * 0.25 = 0.75 truncates
                    // to 0 and is raised to 1.
                    var healerCountCoeff =
                        GlobalPreferences.Instance.GetValue("healerCountCoef", "0.25").ToFloat();

                    included.count = (int)(w.count /  (w.swarmCount * w.swarmCount) * healerCountCoeff);
                    
                    // HACK: 1 mage should be always
                    if (included.count == 0)
                    {
                        included.count = 1;
                    }

                    // The interval grows by 1 / coefficient, so it is 4 times longer at the
                    // default 0.25.
                    included.spawnTimer = spawnTimer * (1.0f/ healerCountCoeff);
                }
                else
                {
                    // Other included creeps come one per swarm of the main wave, on the same
                    // interval.
                    included.count = w.count / w.swarmCount;
                    included.spawnTimer = spawnTimer;
                }

                included.waveAbility = null;
                included.swarmCount = 1;
                w.includedWaves[0] = included;
            }

            return w;
        }

        /// <summary>
        /// Returns the creep's current wave length and advances it by its group's increment, so a
        /// start of 5 with an increment of 2 yields 5, 7 and 9 on successive waves of that creep.
        /// </summary>
        private static int GetNextCreepCount(GameEntitySL creep, RandomSL randomLevel, Dictionary<string, int> waveLengthByCreep)
        {
            var count = waveLengthByCreep[creep.name];
                    waveLengthByCreep[creep.name] =
                        count + randomLevel.GetCountIncrement(creep.groups);
                    return count;
        }

        /// <summary>
        /// Names of all creep entities whose groups value equals key, in entity order.
        /// </summary>
        private static ArrayList CreepsByGroup(string key, GameEntitiesSL creepEntities)
        {
            var res = new ArrayList();

            for (int i = 0; i < creepEntities.gameEntities.Length; ++i)
            {
                var creep = creepEntities.gameEntities[i];

                if (creep.groups == key)
                {
                    res.Add(creep.name);
                }
            }

            return res;
        }

        /// <summary>
        /// Chooses creep groups from creeps and expands them into creep names. When there are more
        /// groups than count, count distinct groups are drawn at random; otherwise every group is
        /// taken. A null array gives an empty list.
        /// </summary>
        private static ArrayList RollCreeps(RandomCreepSL[] creeps, int count, GameEntitiesSL creepEntities)
        {
            if (creeps == null)
            {
                Logger.LogWarning("WARNING: No creeps for RollCreeps");
                return new ArrayList();
            }

            var r = new Random();

            var creepTypes = new ArrayList();

            for (int i = 0; i < creeps.Length; ++i)
            {
                creepTypes.Add(creeps[i].type);
            }

            var res = new ArrayList();
            if (creepTypes.Count > count)
            {
                for (int i = 0; i < count; ++i)
                {
                    int selectedIndex = r.Next(0, creepTypes.Count);
                    string selectedItem = (string)creepTypes[selectedIndex];
                    
                    // Removing the drawn group keeps later draws distinct.
                    creepTypes.RemoveAt(selectedIndex);

                    res.AddRange(CreepsByGroup(selectedItem, creepEntities));
                }
            }
            else
            {
                for (int i = 0; i < creepTypes.Count; ++i)
                {
                    string selectedItem = (string)creepTypes[i];
                    res.AddRange(CreepsByGroup(selectedItem, creepEntities));
                }
            }

            return res;
        }
    }
}
