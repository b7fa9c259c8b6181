/*
 * Applies a finished game session, or a gain of player levels, to the achievements held in one
 * Profile, and can also preview a session's effect without changing any achievement. CheckAchieves
 * and CheckLevelUpAchieves turn session counts into lists of prerequisite checks and hand them to
 * SetAchieveValue, which completes an achievement when one value reaches its target, or to
 * AddAchieveValue, which accumulates progress. Both look achievements up by category and filter
 * them with CheckAchieve. Every achievement completed during a call is collected in one list whose
 * rewards SetAchieveReward pays out at the end, and flags in the caller's ProfileParts record
 * which parts of the profile changed. ForecastAchieves runs per-session checks through
 * ForecastAchieve, which computes the resulting progress but writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.achieve;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.statistics;

namespace com.fenbenix.td.logic
{
    /// <summary>
    /// Keeps no state besides the profile, so every result depends only on that profile and on the
    /// arguments of each call.
    /// </summary>
    public class AchieveHelper
    {
        /// <summary>
        /// Every read and change of achievements, gold, silver and experience goes through this
        /// profile, including the category lookup in GetAchievesByCategory.
        /// </summary>
        private Profile _profile;

        /// <summary>
        /// All later calls act on the profile given here.
        /// </summary>
        public AchieveHelper(Profile profile)
        {
            _profile = profile;
        }

        /// <summary>
        /// Checks achievements of the GainLevel category for each level gained and pays rewards for
        /// any it completes. parts is only ever widened with |=, never cleared, so flags set by
        /// earlier work of the caller survive.
        /// </summary>
        public void CheckLevelUpAchieves(int oldLevel, int newLevel, ref ProfileParts parts)
        {
            // When newLevel is not above oldLevel nothing runs at all, not even the reward step.
            if (oldLevel < newLevel)
            {
                var newAchieves = new List<Achieve>();
                bool save = false;
                // Each level passed is checked on its own, so a jump over several levels misses
                // none: oldLevel 3 and newLevel 6 give i = 4, 5 and 6.
                for (int i = oldLevel + 1; i <= newLevel; i++)
                {
                    // The call sits on the left of || so it always runs; with save on the left, C#
                    // would skip the call once save became true and later levels would go
                    // unchecked. The same ordering is used for every Add and Set call in this
                    // class. The level number is passed both as the value and as the ID check, so
                    // SetAchieveValue also needs i to reach the achievement's target count.
                    save = SetAchieveValue(AchieveCategories.GainLevel, i, newAchieves,
                        new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                        new AchievePrereqCheck(AchievePrereqCategories.ID, i))
                        || save;
                }

                // The Achieves flag is raised only when at least one achievement completed; the
                // reward step below can still add its own flags.
                if (save)
                {
                    parts |= ProfileParts.Achieves;
                }

                // Runs even when newAchieves is empty; SetAchieveReward then does nothing.
                SetAchieveReward(newAchieves, ref parts);
            }
        }

        /// <summary>
        /// Predicts, for each unfinished achievement of the session's level and mode, what progress
        /// this session would bring. Every case builds per-session checks (ActionPerSession 1, the
        /// level key and the mode string), tries the whole-session total first and, if that gives
        /// no forecast, tries single cards or targets, keeping the first non-null result. So each
        /// achievement yields at most one AchieveStatus, and achievements whose checks all fail, or
        /// whose category has no case, are left out.
        /// </summary>
        public AchieveStatus[] ForecastAchieves(SessionAction action)
        {
            int? result;
            var list = new List<AchieveStatus>();

            // Only the achievements the profile returns for this level statistic are forecast,
            // whereas CheckAchieves reaches every achievement of a category and leaves the Level
            // check to filter them.
            foreach (Achieve achieve in _profile.GetAchievesInLevel(_profile.GetLevelStatistic(action.LevelKey, action.Mode)))
            {
                // Finished achievements get no status, since no progress can be added to them.
                if (achieve.Completed)
                {
                    continue;
                }

                switch (achieve.Params.AchieveSL.category)
                {
                    #region ForceWave

                    // The value is the number of provocations in the session; with Progress 2,
                    // target 5 and 3 provocations, ForecastAchieve returns 5.
                    case AchieveCategories.ForceWave:
                        result = ForecastAchieve(achieve, action.Provocations,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }

                        break;

                    #endregion

                    #region BuildTower

                    // The total is also given as the TowersBuildCount check, so an achievement
                    // without an ID prerequisite can match the sum over all towers: towers built 2
                    // and 3 times give 5.
                    case AchieveCategories.BuildTower:
                        int totalBuilds = action.Towers.Sum(t => t.Builds);

                        result = ForecastAchieve(achieve, totalBuilds,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                            new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, totalBuilds));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            // Only when the total matched nothing is each tower tried with its own
                            // build count and its card key as ID.
                            foreach (TowerCardUsage t in action.Towers)
                            {
                                result = ForecastAchieve(achieve, t.Builds,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.ID, t.CardKey.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, t.Builds));

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                    // The first tower that gives a forecast ends the loop, so one
                                    // achievement never gets two statuses.
                                    break;
                                }
                            }
                        }

                        break;

                    #endregion

                    #region WinLevelBuildTower

                    // These achievements name a tower through their ID prerequisite; without a
                    // non-empty value there is no tower to test and the achievement is skipped.
                    case AchieveCategories.WinLevelBuildTower:
                        AchievePrereqSL prereq = achieve.Params.AchieveSL.GetPrereq(AchievePrereqCategories.ID);
                        if (prereq == null || string.IsNullOrEmpty(prereq.val))
                        {
                            break;
                        }

                        // Takes the session's entry for the named tower when there is one.
                        TowerCardUsage usage = action.Towers.FirstOrDefault(t => t.CardKey.ToString() == prereq.val);
                        // A tower absent from the session gets a new TowerCardUsage with only
                        // CardKey set, so the checks still run with that entry's default Builds.
                        // Enum.Parse throws if prereq.val cannot be parsed as a Cards value.
                        if (usage == null)
                            usage = new TowerCardUsage() { CardKey = (Cards)Enum.Parse( typeof( Cards ), prereq.val)};

                        // The value is fixed at 1 for the one won level; whether the tower's build
                        // count is enough is decided only by the TowersBuildCount prerequisite.
                        result = ForecastAchieve(achieve, 1,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                            new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()),
                            new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        break;

                    #endregion

                    #region KillCreep

                    // Same total-then-single pattern as tower builds, summing Kills over all creep
                    // targets; the single tries pass each Target as the ID check.
                    case AchieveCategories.KillCreep:
                        int totalKilling = action.Creeps.Sum(c => c.Kills);

                        result = ForecastAchieve(achieve, totalKilling,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            // Each target is tried with its own kill count, stopping at the first
                            // forecast.
                            foreach (Killing c in action.Creeps)
                            {
                                result = ForecastAchieve(achieve, c.Kills,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.ID, c.Target));

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                    break;
                                }
                            }
                        }

                        break;

                    #endregion

                    #region KillTotem

                    // Same pattern for totems, using the totems' kill counts and targets.
                    case AchieveCategories.KillTotem:
                        int totalTotemKilling = action.Totems.Sum(t => t.Kills);

                        result = ForecastAchieve(achieve, totalTotemKilling,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            foreach (Killing totem in action.Totems)
                            {
                                result = ForecastAchieve(achieve, totem.Kills,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.ID, totem.Target));

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                    break;
                                }
                            }
                        }
                        break;

                    #endregion

                    #region DealMagicDamage

                    // Each card's Damage is cast to int before summing, so fractions are dropped
                    // per card: two cards with 2.6 damage give a total of 4 here.
                    case AchieveCategories.DealMagicDamage:
                        int totalDamage = action.Magic.Sum(m => (int)m.Damage);

                        result = ForecastAchieve(achieve, totalDamage,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            foreach (MagicCardUsage m in action.Magic)
                            {
                                result = ForecastAchieve(achieve, (int)m.Damage,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.ID, m.CardKey.ToString())
                                    );

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                    break;
                                }
                            }
                        }

                        break;

                    #endregion

                    #region SellTower

                    // Sales are summed like builds, and the sale count is also passed as the
                    // TowersBuildCount check.
                    case AchieveCategories.SellTower:
                        int totalSale = action.Towers.Sum(t => t.Sales);

                        result = ForecastAchieve(achieve, totalSale,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                            new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, totalSale));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            foreach (TowerCardUsage t in action.Towers)
                            {
                                result = ForecastAchieve(achieve, t.Sales,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.ID, t.CardKey.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, t.Sales));

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                    break;
                                }
                            }
                        }

                        break;

                    #endregion

                    #region UpgradeTower

                    // Upgrades fall back in four steps: both tiers together, then all Up1Count
                    // tagged Tier 2, then all Up2Count tagged Tier 3, then each tower per tier.
                    // For tower A with Up1Count 2 and Up2Count 1 and tower B with Up1Count 1 and
                    // Up2Count 0, the steps try 4, then 3, then 1.
                    case AchieveCategories.UpgradeTower:
                        int totalUpgrades1 = action.Towers.Sum(t => t.Up1Count);
                        int totalUpgrades2 = action.Towers.Sum(t => t.Up2Count);

                        result = ForecastAchieve(achieve, totalUpgrades1 + totalUpgrades2,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            result = ForecastAchieve(achieve, totalUpgrades1,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.Tier, 2));

                            if (result.HasValue)
                            {
                                list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                            }
                            else
                            {
                                result = ForecastAchieve(achieve, totalUpgrades2,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.Tier, 3));

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                }
                                else
                                {
                                    // Per tower, the Tier 2 count is tried before the Tier 3
                                    // count, and the first forecast from either ends the loop.
                                    foreach (TowerCardUsage t in action.Towers)
                                    {
                                        result = ForecastAchieve(achieve, t.Up1Count,
                                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                            new AchievePrereqCheck(AchievePrereqCategories.Tier, 2),
                                            new AchievePrereqCheck(AchievePrereqCategories.ID, t.CardKey.ToString())
                                            );

                                        if (result.HasValue)
                                        {
                                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                            break;
                                        }

                                        result = ForecastAchieve(achieve, t.Up2Count,
                                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                            new AchievePrereqCheck(AchievePrereqCategories.Tier, 3),
                                            new AchievePrereqCheck(AchievePrereqCategories.ID, t.CardKey.ToString())
                                            );

                                        if (result.HasValue)
                                        {
                                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        break;

                    #endregion

                    #region WinLevelWithoutUpgrades

                    // Any upgrade on any tower rules this achievement out for the session; with
                    // none, it is forecast with the value 1.
                    case AchieveCategories.WinLevelWithoutUpgrades:
                        int totalTowerUpgrades = 0;
                        foreach (TowerCardUsage t in action.Towers)
                        {
                            totalTowerUpgrades += t.Up1Count + t.Up2Count;
                        }

                        if (totalTowerUpgrades == 0)
                        {
                            result = ForecastAchieve(achieve, 1,
                                new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                            if (result.HasValue)
                            {
                                list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                            }
                        }

                        break;

                    #endregion

                    #region UseMagic

                    // Same total-then-single pattern for magic cards, counting Uses.
                    case AchieveCategories.UseMagic:
                        int totalMagicUse = action.Magic.Sum(m => m.Uses);

                        result = ForecastAchieve(achieve, totalMagicUse,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }
                        else
                        {
                            foreach (MagicCardUsage m in action.Magic)
                            {
                                result = ForecastAchieve(achieve, m.Uses,
                                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                                    new AchievePrereqCheck(AchievePrereqCategories.ID, m.CardKey.ToString())
                                    );

                                if (result.HasValue)
                                {
                                    list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                                    break;
                                }
                            }
                        }

                        break;

                    #endregion

                    #region WinLevel

                    // Only cards with non-zero uses or builds count as used; their names are
                    // passed as the TowerUsedId and MagicUsedId lists, and their uses and builds
                    // as the count checks.
                    case AchieveCategories.WinLevel:
                        List<string> magicUsed = new List<string>();
                        int magicUsedTotal = 0;
                        foreach (MagicCardUsage m in action.Magic)
                        {
                            if (m.Uses != 0)
                            {
                                magicUsed.Add(m.CardKey.ToString());
                                magicUsedTotal += m.Uses;
                            }
                        }

                        List<string> towersUsed = new List<string>();
                        int towersUsedTotal = 0;
                        foreach (TowerCardUsage t in action.Towers)
                        {
                            if (t.Builds != 0)
                            {
                                towersUsed.Add(t.CardKey.ToString());
                                towersUsedTotal += t.Builds;
                            }
                        }

                        // SessionStars is given as 0 here, while CheckAchieves passes the stars it
                        // receives. The prime left is Prime minus SellPool: Prime 120 with
                        // SellPool 30 gives 90.
                        result = ForecastAchieve(achieve, 1,
                            new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                            new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionStars, 0),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionPrimeLeft, action.Prime - action.SellPool),
                            new AchievePrereqCheck(AchievePrereqCategories.SessionHealthLeft, action.Life),
                            new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, towersUsedTotal),
                            new AchievePrereqCheck(AchievePrereqCategories.MagicUsedCount, magicUsedTotal),
                            new AchievePrereqCheck(AchievePrereqCategories.TowerUsedId, towersUsed),
                            new AchievePrereqCheck(AchievePrereqCategories.MagicUsedId, magicUsed));

                        if (result.HasValue)
                        {
                            list.Add(new AchieveStatus(achieve.Key, result.HasValue ? result.Value : 0));
                        }

                        break;

                    #endregion

                    // Categories without a case, such as GainLevel, get no forecast.
                    default: break;
                }
            }

            // Statuses come out in the order the profile listed the achievements.
            return list.ToArray();
        }

        /// <summary>
        /// Applies a finished session to the achievements. For each category, per-card counts are
        /// added to global achievements (ActionGlobal) with AddAchieveValue and matched against
        /// per-session achievements (ActionPerSession) with SetAchieveValue; then session totals
        /// are matched against the per-session ones. Every call adds 1 to WinLevel achievements
        /// whose checks pass, and stars only feeds the SessionStars check. Completed achievements
        /// are collected, the Achieves flag is raised if any progress changed, and rewards are paid
        /// at the end.
        /// </summary>
        public void CheckAchieves(SessionAction action, int stars, ref ProfileParts parts)
        {
            var newAchieves = new List<Achieve>();
            bool save = false;
            // A list copy of the session's towers, so the entries added below never change
            // action.Towers itself.
            List<TowerCardUsage> towersUsage = action.Towers.ToList();

            // Looks only at unfinished WinLevelBuildTower achievements of this level, and adds an
            // entry for each named tower missing from the session so its per-session checks still
            // run. The Any test keeps a tower from being added twice when several achievements
            // name it.
            foreach (Achieve achieve in _profile.GetAchievesInLevel(_profile.GetLevelStatistic(action.LevelKey, action.Mode)))
            {
                if (!achieve.Completed && achieve.Params.AchieveSL.category == AchieveCategories.WinLevelBuildTower)
                {
                    AchievePrereqSL prereq = achieve.Params.AchieveSL.GetPrereq(AchievePrereqCategories.ID);
                    if (prereq != null && !string.IsNullOrEmpty(prereq.val) && !towersUsage.Any(t => t.CardKey.ToString() == prereq.val))
                    {
                        towersUsage.Add(new TowerCardUsage() { CardKey = (Cards)Enum.Parse(typeof(Cards), prereq.val) });
                    }
                }
            }

            #region ForceWave

            // Provocations feed both the global count, which grows across sessions, and the
            // per-session threshold; a session without provocations touches neither.
            if (action.Provocations > 0)
            {
                save = AddAchieveValue(AchieveCategories.ForceWave, action.Provocations, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;

                save = SetAchieveValue(AchieveCategories.ForceWave, action.Provocations, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region BuildTower

			// Sums builds only over towers that were built at least once; it is reused below for
			// creep and totem kills.
			int n = 0;
            foreach (TowerCardUsage usage in towersUsage)
            {
                // These two per-session checks come before the zero-builds skip, so every tower in
                // towersUsage, including those added above with no builds, is tested for
                // BuildTower and WinLevelBuildTower.
                save = SetAchieveValue(AchieveCategories.BuildTower, usage.Builds, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds))
                    || save;

                // Value 1 stands for the won level; the tower's build count only enters through
                // the TowersBuildCount check.
                save = SetAchieveValue(AchieveCategories.WinLevelBuildTower, 1, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds))
                    || save;

                // Towers never built add nothing to the global count, which AddAchieveValue would
                // ignore anyway for a zero value.
                if (usage.Builds == 0)
                {
                    continue;
                }

                n += usage.Builds;
                save = AddAchieveValue(AchieveCategories.BuildTower, usage.Builds, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds))
                    || save;
            }

            // The session total is matched without an ID, so towers built 2 and 3 times can
            // complete a per-session target of 5.
            if (n > 0)
            {
                save = SetAchieveValue(AchieveCategories.BuildTower, n, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, n))
                    || save;
            }

            #endregion

            #region KillCreep

			// Creep kills come straight from action.Creeps; no zero-usage entries are added for
			// them.
			n = 0;
            // Each target with kills adds to global progress and is matched against per-session
            // targets, with its Target as the ID check.
            foreach (Killing creepUsage in action.Creeps)
            {
                if (creepUsage.Kills == 0)
                {
                    continue;
                }

				n += creepUsage.Kills;
                save = AddAchieveValue(AchieveCategories.KillCreep, creepUsage.Kills, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, creepUsage.Target))
                    || save;

                save = SetAchieveValue(AchieveCategories.KillCreep, creepUsage.Kills, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, creepUsage.Target))
                    || save;
            }

            // Total kills over all targets are matched without an ID check.
            if (n > 0)
            {
                save = SetAchieveValue(AchieveCategories.KillCreep, n, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region KillTotem

			// Same scheme for totems as for creeps.
			n = 0;
            foreach (Killing totemUsage in action.Totems)
            {
                if (totemUsage.Kills == 0)
                {
                    continue;
                }

                n += totemUsage.Kills;
                save = AddAchieveValue(AchieveCategories.KillTotem, totemUsage.Kills, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, totemUsage.Target))
                    || save;

                save = SetAchieveValue(AchieveCategories.KillTotem, totemUsage.Kills, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, totemUsage.Target))
                    || save;
            }

            if (n > 0)
            {
                save = SetAchieveValue(AchieveCategories.KillTotem, n, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region DealMagicDamage

			// Damage is summed as float and truncated once for the total, while each card's checks
			// use its own truncated damage: two cards with 2.6 damage give 2 each but a total of
			// 5.
			float floatDamage = 0;
            foreach (MagicCardUsage magicUsage in action.Magic)
            {
                if (magicUsage.Damage == 0)
                {
                    continue;
                }

                floatDamage += magicUsage.Damage;
                save = AddAchieveValue(AchieveCategories.DealMagicDamage, (int)magicUsage.Damage, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, magicUsage.CardKey.ToString()))
                    || save;

                save = SetAchieveValue(AchieveCategories.DealMagicDamage, (int)magicUsage.Damage, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, magicUsage.CardKey.ToString()))
                    || save;
            }

            if (floatDamage > 0)
            {
                save = SetAchieveValue(AchieveCategories.DealMagicDamage, (int)floatDamage, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region SellTower

            // Sales are taken from towersUsage; added entries are skipped whenever their Sales is
            // zero.
            int totalSale = 0;
            foreach (TowerCardUsage usage in towersUsage)
            {
                if (usage.Sales == 0)
                {
                    continue;
                }

                totalSale += usage.Sales;
                save = AddAchieveValue(AchieveCategories.SellTower, usage.Sales, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()))
                    || save;

                save = SetAchieveValue(AchieveCategories.SellTower, usage.Sales, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()))
                    || save;
            }

            if (totalSale > 0)
            {
                save = SetAchieveValue(AchieveCategories.SellTower, totalSale, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region UpgradeTower

            // Up1Count is always tagged Tier 2 and Up2Count Tier 3; totals grow even for towers
            // with no upgrades, and a tier is only checked per tower when its count is above zero.
            int totalTowerUpgrades1 = 0;
            int totalTowerUpgrades2 = 0;
            foreach (TowerCardUsage usage in towersUsage)
            {
                totalTowerUpgrades1 += usage.Up1Count;
                totalTowerUpgrades2 += usage.Up2Count;

                if (usage.Up1Count > 0)
                {
                    save = AddAchieveValue(AchieveCategories.UpgradeTower, usage.Up1Count, newAchieves,
                        new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                        new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                        new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                        new AchievePrereqCheck(AchievePrereqCategories.Tier, 2),
                        new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()))
                        || save;

                    save = SetAchieveValue(AchieveCategories.UpgradeTower, usage.Up1Count, newAchieves,
                        new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                        new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                        new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                        new AchievePrereqCheck(AchievePrereqCategories.Tier, 2),
                        new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()))
                        || save;
                }

                if (usage.Up2Count > 0)
                {
                    save = AddAchieveValue(AchieveCategories.UpgradeTower, usage.Up2Count, newAchieves,
                        new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                        new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                        new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                        new AchievePrereqCheck(AchievePrereqCategories.Tier, 3),
                        new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()))
                        || save;

                    save = SetAchieveValue(AchieveCategories.UpgradeTower, usage.Up2Count, newAchieves,
                        new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                        new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                        new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                        new AchievePrereqCheck(AchievePrereqCategories.Tier, 3),
                        new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()))
                        || save;
                }
            }

            // The tier totals are matched per session without an ID check.
            if (totalTowerUpgrades1 > 0)
            {
                save = SetAchieveValue(AchieveCategories.UpgradeTower, totalTowerUpgrades1, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.Tier, 2))
                    || save;
            }

            if (totalTowerUpgrades2 > 0)
            {
                save = SetAchieveValue(AchieveCategories.UpgradeTower, totalTowerUpgrades2, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.Tier, 3))
                    || save;
            }

            // Both tiers together form the combined per-session total; a session with no upgrades
            // at all goes to the else branch.
            if (totalTowerUpgrades1 + totalTowerUpgrades2 > 0)
            {
                save = SetAchieveValue(AchieveCategories.UpgradeTower, totalTowerUpgrades1 + totalTowerUpgrades2, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }
            else
            {
                // With no upgrades the level counts once toward global WinLevelWithoutUpgrades
                // progress and once as a per-session threshold with the value 1.
                save = AddAchieveValue(AchieveCategories.WinLevelWithoutUpgrades, 1, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;

                save = SetAchieveValue(AchieveCategories.WinLevelWithoutUpgrades, 1, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region UseMagic

            int totalUse = 0;
            foreach (MagicCardUsage magicUsage in action.Magic)
            {
                if (magicUsage.Uses == 0)
                {
                    continue;
                }

                totalUse += magicUsage.Uses;
                save = AddAchieveValue(AchieveCategories.UseMagic, magicUsage.Uses, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, magicUsage.CardKey.ToString()))
                    || save;

                save = SetAchieveValue(AchieveCategories.UseMagic, magicUsage.Uses, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                    new AchievePrereqCheck(AchievePrereqCategories.ID, magicUsage.CardKey.ToString()))
                    || save;
            }

            if (totalUse > 0)
            {
                save = SetAchieveValue(AchieveCategories.UseMagic, totalUse, newAchieves,
                    new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                    new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                    new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()))
                    || save;
            }

            #endregion

            #region WinLevel

            // totalUse is reset and counted again, giving the same total as the UseMagic section,
            // alongside the names of cards used at least once.
            List<string> magicUsed = new List<string>();
            totalUse = 0;
            foreach (MagicCardUsage magicUsage in action.Magic)
            {
                if (magicUsage.Uses != 0)
                {
                    magicUsed.Add(magicUsage.CardKey.ToString());
                    totalUse += magicUsage.Uses;
                }
            }

            // Taken from towersUsage, but an added entry only appears in the list if its Builds is
            // non-zero.
            List<string> towersUsed = new List<string>();
            int totalTowersBuild = 0;
            foreach (TowerCardUsage t in towersUsage)
            {
                if (t.Builds != 0)
                {
                    towersUsed.Add(t.CardKey.ToString());
                    totalTowersBuild += t.Builds;
                }
            }

            // One won level counted globally, with the full session description so prerequisites
            // can demand stars, prime left, health left, build and use counts, or specific cards.
            save = AddAchieveValue(AchieveCategories.WinLevel, 1, newAchieves,
                new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1),
                new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                new AchievePrereqCheck(AchievePrereqCategories.SessionStars, stars),
                new AchievePrereqCheck(AchievePrereqCategories.SessionPrimeLeft, action.Prime - action.SellPool),
                new AchievePrereqCheck(AchievePrereqCategories.SessionHealthLeft, action.Life),
                new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, totalTowersBuild),
                new AchievePrereqCheck(AchievePrereqCategories.MagicUsedCount, totalUse),
                new AchievePrereqCheck(AchievePrereqCategories.TowerUsedId, towersUsed),
                new AchievePrereqCheck(AchievePrereqCategories.MagicUsedId, magicUsed))
                || save;

            // The same description matched per session with the value 1.
            save = SetAchieveValue(AchieveCategories.WinLevel, 1, newAchieves,
                new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1),
                new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey),
                new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()),
                new AchievePrereqCheck(AchievePrereqCategories.SessionStars, stars),
                new AchievePrereqCheck(AchievePrereqCategories.SessionPrimeLeft, action.Prime - action.SellPool),
                new AchievePrereqCheck(AchievePrereqCategories.SessionHealthLeft, action.Life),
                new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, totalTowersBuild),
                new AchievePrereqCheck(AchievePrereqCategories.MagicUsedCount, totalUse),
                new AchievePrereqCheck(AchievePrereqCategories.TowerUsedId, towersUsed),
                new AchievePrereqCheck(AchievePrereqCategories.MagicUsedId, magicUsed))
                || save;

            #endregion

            // save is true if any Add or Set call changed or completed an achievement.
            if (save)
            {
                parts |= ProfileParts.Achieves;
            }

            // Rewards are paid once after all categories. Each Add and Set call skips finished
            // achievements, so an achievement completed here enters newAchieves only once and is
            // paid only once.
            SetAchieveReward(newAchieves, ref parts);
        }

        /// <summary>
        /// Sums the gold, silver and experience rewards of the newly completed achievements and
        /// applies each total only when it is positive; an empty list changes nothing.
        /// </summary>
        private void SetAchieveReward(IList<Achieve> newAchieves, ref ProfileParts parts)
        {
            if (newAchieves.Count > 0)
            {
                int totalGold = 0;
                int totalSilver = 0;
                int totalXP = 0;

                foreach (Achieve newAchieve in newAchieves)
                {
                    totalGold += newAchieve.Params.AchieveSL.rewardGold;
                    totalSilver += newAchieve.Params.AchieveSL.rewardSilver;
                    totalXP += newAchieve.Params.AchieveSL.rewardXP;
                }

                // Gold and silver both raise the Main flag; raising it twice leaves it the same.
                if (totalGold > 0)
                {
                    _profile.Gold += totalGold;
                    parts |= ProfileParts.Main;
                }

                if (totalSilver > 0)
                {
                    _profile.Silver += totalSilver;
                    parts |= ProfileParts.Main;
                }

                if (totalXP > 0)
                {
                    // Experience goes through ProfileHelper.AddExp, which gets parts by reference
                    // and can add flags of its own.
                    ProfileHelper.AddExp(totalXP, _profile, ref parts);
                }
            }
        }

        /// <summary>
        /// Threshold check for one value: each unfinished achievement of the category whose checks
        /// pass is completed when value reaches its target, and left untouched otherwise; no
        /// partial progress is stored. With target 10, value 7 changes nothing and value 12
        /// completes it. Returns true only if at least one achievement completed.
        /// </summary>
        private bool SetAchieveValue(AchieveCategories category, int value, List<Achieve> newAchieves, params AchievePrereqCheck[] checkPrereqs)
        {
            bool save = false;

            foreach (Achieve achieve in GetAchievesByCategory(category))
            {
                if (achieve.Completed)
                {
                    continue;
                }

                // The && runs CheckAchieve first and compares the value only for achievements that
                // pass.
                if (CheckAchieve(achieve, checkPrereqs) && value >= achieve.Params.AchieveSL.targetCount)
                {
                    // Progress is set to the target and not to the value, so a value of 12 against
                    // target 10 stores 10.
                    achieve.Progress = achieve.Params.AchieveSL.targetCount;
                    achieve.Completed = true;
                    // LastModify is stamped from the current UTC time through
                    // ToUnixTimeMiliseonds.
                    achieve.LastModify = DateTime.UtcNow.ToUnixTimeMiliseonds();

                    save = true;
                    newAchieves.Add(achieve);
                }
            }

            return save;
        }

        /// <summary>
        /// Accumulating version: adds value to the stored Progress of each unfinished achievement
        /// whose checks pass, completing it once the sum reaches the target. With Progress 7 and
        /// target 10, value 2 stores 9 and value 5 completes it with Progress 10. Returns true
        /// whenever any achievement changed.
        /// </summary>
        private bool AddAchieveValue(AchieveCategories category, int value, List<Achieve> newAchieves, params AchievePrereqCheck[] checkPrereqs)
        {
            bool save = false;

            foreach (Achieve achieve in GetAchievesByCategory(category))
            {
                if (achieve.Completed)
                {
                    continue;
                }

                if (CheckAchieve(achieve, checkPrereqs))
                {
                    // A value of zero or below still completes an achievement whose Progress
                    // already reaches the target.
                    if (achieve.Progress + value >= achieve.Params.AchieveSL.targetCount)
                    {
                        achieve.Progress = achieve.Params.AchieveSL.targetCount;
                        achieve.Completed = true;
                        achieve.LastModify = DateTime.UtcNow.ToUnixTimeMiliseonds();

                        newAchieves.Add(achieve);
                        save = true;
                    }
                    else if (value > 0)
                    {
                        // Otherwise only a positive value is added, so zero or negative values
                        // leave Progress and LastModify alone.
                        achieve.Progress += value;
                        achieve.LastModify = DateTime.UtcNow.ToUnixTimeMiliseonds();

                        save = true;
                    }
                }
            }

            return save;
        }

        /// <summary>
        /// A category with no entry in the profile's lookup gives an empty array, so the Add and
        /// Set loops simply run zero times.
        /// </summary>
        private Achieve[] GetAchievesByCategory(AchieveCategories category)
        {
            Achieve[] array;
            if (!_profile.AchievesByCategory.TryGetValue(category, out array))
            {
                array = new Achieve[0];
            }
            return array;
        }

        /// <summary>
        /// Every prerequisite of the achievement must be met by at least one of the given checks:
        /// an AND over prerequisites and an OR over checks. An achievement with no prerequisites
        /// passes any set of checks, and one with prerequisites fails when no checks are given.
        /// Checks are read in order, so the first accepted check settles a prerequisite.
        /// </summary>
        private bool CheckAchieve(Achieve achieve, params AchievePrereqCheck[] checkPrereqs)
        {
            foreach (AchievePrereqSL prereq in achieve.Params.AchieveSL.prereqs)
            {
                bool isAllow = false;
                foreach (AchievePrereqCheck checkPrereq in checkPrereqs)
                {
                    if (prereq.Check(checkPrereq))
                    {
                        isAllow = true;
                        break;
                    }
                    else if (prereq.type == AchievePrereqTypes.Not && prereq.category == checkPrereq.Category)
                    {
                        // A prerequisite of type Not fails the whole achievement as soon as a
                        // check of its own category is not accepted, even if a later check would
                        // have been.
                        return false;
                    }
                }

                // No check accepted this prerequisite, so the achievement does not qualify.
                if (!isAllow)
                {
                    return false;
                }
            }
            // Reached only when every prerequisite found an accepting check.
            return true;
        }

        /// <summary>
        /// Mirrors AddAchieveValue but writes nothing: returns the target when Progress plus value
        /// reaches it, Progress plus value when value is positive, and null when the checks fail or
        /// nothing would change. With Progress 3 and target 10, value 4 gives 7, value 9 gives 10,
        /// and value 0 gives null.
        /// </summary>
        private int? ForecastAchieve(Achieve achieve, int value, params AchievePrereqCheck[] checkPrereqs)
        {
            if (CheckAchieve(achieve, checkPrereqs))
            {
                if (achieve.Progress + value >= achieve.Params.AchieveSL.targetCount)
                {
                    return achieve.Params.AchieveSL.targetCount;
                }
                else if (value > 0)
                {
                    return achieve.Progress + value;
                }
            }

            // Null means "no forecast", which ForecastAchieves takes as a reason to try the next
            // fallback or skip the achievement.
            return null;
        }
    }
}
