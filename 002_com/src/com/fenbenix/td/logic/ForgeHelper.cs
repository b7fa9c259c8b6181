/*
 * Computes forge previews without touching the profile: the card a fuse or an evolution would
 * produce, and a text listing which stats would rise. The two forecasts repeat the arithmetic of
 * FuseCardActionProcessor and EvolCardActionProcessor and set values only on clones.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public static class ForgeHelper
    {
        public static Card GetFuseForecastCard(Card targetCard, List<Card> selectedCards)
        {
            float newFusePower = 0;
            float levelByFusePower = 0;

            // Fuse power builds up in list order, and the level is recomputed from the running
            // total each time. Reaching the rarity's levelLimit caps the level and stops the loop:
            // with limit 10 and totals giving 4, 7 and then 11, the result is 10. An empty list
            // leaves the level at 0.
            foreach (Card card in selectedCards)
            {
                newFusePower += card.Params.FusePower;

                levelByFusePower = targetCard.Params.GetLevelByAddFusePower(newFusePower);

                if (levelByFusePower >= targetCard.Params.RaritySetting.levelLimit)
                {
                    levelByFusePower = targetCard.Params.RaritySetting.levelLimit;
                    break;
                }

            }

            // Unlike the evolution forecast, the fuse clone keeps the target's Id.
            Card targetCardClone = targetCard.Clone() as Card;
            targetCardClone.FuseLevel = levelByFusePower;

            return targetCardClone;

        }

        public static Card GetEvolForecastCard(Card targetCard, Card evolCard)
        {
            Card targetCardClone = targetCard.Clone() as Card;
            targetCardClone.Id = System.Guid.NewGuid().ToString();
            // Same rule as the evolution itself: levels are added and clamped to 1..3, a 2 and 2
            // pair takes the twoOnTwoEvolution bonus, and the higher fuse level wins.
            targetCardClone.EvolLevel = Mathf.Clamp(targetCard.EvolLevel + evolCard.EvolLevel, 1, 3);
            if (targetCard.EvolLevel == 2 && evolCard.EvolLevel == 2)
            {
                targetCardClone.EvolBonus = targetCardClone.Params.ForgeParams.twoOnTwoEvolution;
            }
            targetCardClone.FuseLevel = targetCard.FuseLevel > evolCard.FuseLevel ? targetCard.FuseLevel : evolCard.FuseLevel;

            return targetCardClone;
        }

        /// <summary>
        /// Lists the stats that rise from originalCard to resultCard, joined by a comma and a
        /// newline. Stats that fall or stay equal are left out, and an empty string means nothing
        /// rose.
        /// </summary>
        public static string GetDifferenceStatsString(Card originalCard, Card resultCard)
        {

            string deltaString = string.Empty;
            float deltaValue = 0;

            // Fire rate is compared raw and shown with at most two decimals, wrapped in the same
            // color tags as the other entries.
            deltaValue = resultCard.Params.FireRate(0) - originalCard.Params.FireRate(0);
            if (deltaValue > 0)
            {
                deltaString += TextUtils.FirstLetterToUpper(Localization.instance.Get("#FIRE_RATE")) + ": "
                                    + "[b33c15]+" + deltaValue.ToString("0.##") + "[000000]";
            }

            // Damage is compared in rounded tenths, so 2.34 and 2.71 become 23 and 27 and the text
            // shows +4.
            deltaValue = Mathf.RoundToInt(resultCard.Params.Damage(0) * 10) - Mathf.RoundToInt(originalCard.Params.Damage(0) * 10);
            if (deltaValue > 0)
            {
                // The separator is added only when something precedes it, so the text never starts
                // with one.
                if (deltaString.Length > 0)
                {
                    deltaString += ",\n";
                }

                deltaString += TextUtils.FirstLetterToUpper(Localization.instance.Get("#DAMAGE")) + ": "
                                    + "[b33c15]+" + deltaValue.ToString("0.##") + "[000000]";
            }

            // Range is compared after rounding each value to a whole number.
            deltaValue = Mathf.RoundToInt(resultCard.Params.FireRange(0)) - Mathf.RoundToInt(originalCard.Params.FireRange(0));
            if (deltaValue > 0)
            {
                if (deltaString.Length > 0)
                {
                    deltaString += ",\n";
                }

                deltaString += TextUtils.FirstLetterToUpper(Localization.instance.Get("#RANGE")) + ": "
                                    + "[b33c15]+" + deltaValue.ToString("0.##") + "[000000] ";
            }


            if (originalCard.Params.Category == CardCategories.Tower || originalCard.Params.Category == CardCategories.Magic)
            {
                Dictionary<string, List<float>> originalAbilities;
                Dictionary<string, List<float>> resultAbilities;
                float lastValue = 0;
                float newValue = 0;
                float valueDelta = 0;
                float valueDelta2 = 0;

                originalAbilities = originalCard.Params.GetForgeAbilities(0);
                resultAbilities = resultCard.Params.GetForgeAbilities(0);
                // Every key of the original abilities is looked up in the result's abilities, so a
                // key missing from the result throws KeyNotFoundException.
                foreach (KeyValuePair<string, List<float>> forgeAbility in originalAbilities)
                {
                    // Values are rounded to one decimal, away from zero, before subtracting: 1.25
                    // becomes 1.3 and 1.54 becomes 1.5, a delta of about 0.2.
                    lastValue = (float)Math.Round(originalAbilities[forgeAbility.Key][0], 1, MidpointRounding.AwayFromZero);
                    newValue = (float)Math.Round(resultAbilities[forgeAbility.Key][0], 1, MidpointRounding.AwayFromZero);
                    valueDelta = newValue - lastValue;

                    // A second value is compared only when the list has one; otherwise its delta
                    // is 0.
                    if (originalAbilities[forgeAbility.Key].Count > 1)
                    {
                        lastValue = (float)Math.Round(originalAbilities[forgeAbility.Key][1], 1, MidpointRounding.AwayFromZero);
                        newValue = (float)Math.Round(resultAbilities[forgeAbility.Key][1], 1, MidpointRounding.AwayFromZero);
                        valueDelta2 = newValue - lastValue;
                    }
                    else
                    {
                        valueDelta2 = 0;
                    }

                    if (valueDelta > 0 || valueDelta2 > 0)
                    {
                        if (deltaString.Length > 0)
                        {
                            deltaString += ",\n";
                        }

                        // The ability key is the localization key of a format string, which
                        // receives both deltas.
                        deltaString += string.Format(Localization.instance.Get(forgeAbility.Key),
                                                    valueDelta,
                                                    valueDelta2);
                    }
                }
            }

            return deltaString;
        }
    }
}
