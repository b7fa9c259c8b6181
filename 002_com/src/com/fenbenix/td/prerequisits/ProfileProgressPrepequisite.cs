/*
 * Condition on a player profile's progress. It asks the profile to compare its current progress
 * level with LevelKey and maps the signed result through CompareType.
 */
using System;
using com.fenbenix.td.model;

namespace com.fenbenix.td.prerequisits
{
    public class ProfileProgressPrepequisite : BasePrerequisite
    {
        public ProfileProgressPrepequisite()
        {

        }

        #region Properties

        public String LevelKey
        {
            get;
            set;
        }

        public CompareTypes CompareType
        {
            get;
            set;
        }

        #endregion

        public override Boolean Confirm(Object args)
        {
            Profile p = args as Profile;
            if (p == null) return false;

            // Only the sign of the result matters. For example, LessThen holds for -1, and
            // MoreThenOrEquals holds for 0.
            int result = p.CompareLevels(p.ProgressLevel, LevelKey);

            switch (CompareType)
            {
                case CompareTypes.LessThen:
                    return result < 0;
                case CompareTypes.LessThenOrEquals:
                    return result <= 0;
                case CompareTypes.MoreThen:
                    return result > 0;
                case CompareTypes.MoreThenOrEquals:
                    return result >= 0;
                case CompareTypes.Equals:
                    return result == 0;
                case CompareTypes.NotEquals:
                    return result != 0;
                // Comparisons without a case here, such as Contains or In, always fail.
                default:
                    return false;
            }
        }
    }
}
