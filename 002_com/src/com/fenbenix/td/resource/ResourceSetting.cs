/*
 * Describes one resource to load, giving its name, its kind and a download flag, and maps the kind
 * to the type its content is deserialized into.
 */
using System;

using com.fenbenix.td.core;

using com.fenbenix.objectmodel;

namespace com.fenbenix.td.resource
{
    [Serializable]
    public class ResourceSetting
    {
        public ResourceSetting() { } // serialize
        public string resourceName;
        /// <summary>
        /// Chooses the deserialization type through GetResourceObjectType and lets ResourceManager
        /// find this setting by kind.
        /// </summary>
        public ResourceTypes resourceType;
        public bool download = true;

        /// <summary>
        /// GameEntity covers several lists that share GameEntitiesSL, and DefaultProfile loads as a
        /// DifferenceTreeNode. Localization maps to string, like any kind without a case.
        /// </summary>
        public Type GetResourceObjectType()
        {
            switch (resourceType)
            {
                case ResourceTypes.GlobalPreferences:
                    return typeof(PreferencesSL);

                case ResourceTypes.DefaultProfile:
                    return typeof(DifferenceTreeNode);

                case ResourceTypes.GameEntity:
                    return typeof(GameEntitiesSL);

                case ResourceTypes.Achieves:
                    return typeof(achieve.AchievesSL);

                case ResourceTypes.Cards:
                    return typeof(CardsSL);

                case ResourceTypes.Levels:
                    return typeof(level.LevelsSL);

                case ResourceTypes.Talents:
                    return typeof(talents.TalentsSL);

                case ResourceTypes.Hints:
                    return typeof(hints.HintsSL);

                case ResourceTypes.RandomLevels:
                    return typeof(level.RandomMapsSL);
                
                case ResourceTypes.RandomGroups:
                    return typeof(randomgroups.RandomGroupsSL);

                case ResourceTypes.Shop:
                    return typeof(ShopCardsSL);

                case ResourceTypes.Random:
                    return typeof(RandomsSL);

                case ResourceTypes.Credits:
                    return typeof(CreditsSL);

                case ResourceTypes.Tutorial:
                    return typeof(TutorialSL);

                case ResourceTypes.EncyclopediaStorySL:
                    return typeof(EncyclopediaStorySL);
                
                case ResourceTypes.Localization:
                    return typeof(string);

                case ResourceTypes.DamageTypes:
                    return typeof(affecting.modifiers.DamageTypesSL);
            }
            // Fallback for any ResourceTypes value that has no case above.
            return typeof(string);
        }
    }
}
