/*
 * Defines observable profile entries and a display helper for achievements. Talent and
 * TutorialStep hold server-updatable values on properties marked UpdateProperty, and each setter
 * reports its property name through OnNotifyChange. AchieveParams pairs an Achieve with its static
 * AchieveSL record and builds localized title, description, reward, progress and sort values from
 * it. Most of those values are computed on first access and cached.
 */
using com.fenbenix.objectmodel;
using System;
using com.fenbenix.td.achieve;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.logic;
using com.fenbenix.td.resource;
using com.fenbenix.td.talents;

namespace com.fenbenix.td.model
{
	public class Talent : DynamicObservableObject<Talent>
    {
		/// <summary>
		/// Values of Status: not available below the talent's minimum player level, New once it
		/// becomes available, Seen after the talents panel was entered.
		/// </summary>
		public static class States
		{
			public const int NotAvailable = 0;
			public const int New = 1;
			public const int Seen = 2;
		}

		private string _key = string.Empty;
		[UpdateProperty]
        public string Key
		{
			get { return _key; }
			set {  if(_key != value) _key = value; OnNotifyChange(new string[] { "Key" }); }
		}
		private int _level;
		[UpdateProperty]
        public int Level
		{
			get { return _level; }
			set { if(_level != value) _level = value; OnNotifyChange(new string[] { "Level" }); }
		}
		private int _status;
		[UpdateProperty]
        public int Status
		{
			get { return _status; }
			set { if(_status != value) _status = value; OnNotifyChange(new string[] { "Status" }); }
		}

        public override string ToString()
        {
            return string.Format("[Talent: Key={0}, Level={1}, Status={2}]", Key, Level, Status);
        }

		/// <summary>
		/// Resolved from the talent resources on first access and then cached. While Key is empty
		/// it stays null and is looked up again on each access, and a later change to Key does not
		/// refresh a value already cached.
		/// </summary>
		private TalentSL _talentSL;
		public com.fenbenix.td.talents.TalentSL TalentSL
		{
		  get { if(_talentSL == null && !string.IsNullOrEmpty(Key)) _talentSL = ResourceManager.Instance.Talents.GetTalentWithName(Key); return _talentSL; }
		}
    }

    public class TutorialStep : DynamicObservableObject<TutorialStep>
    {
		private string _id = string.Empty;
		[UpdateProperty]
        public string Id
		{
			get { return _id; }
			set {  if(_id != value) _id = value; OnNotifyChange(new string[] { "Id" }); }
		}

		private bool _completed;
		[UpdateProperty]
        public bool Completed
		{
			get { return _completed; }
			set { if(_completed != value) _completed = value; OnNotifyChange(new string[] { "Completed" }); }
		}

        public override string ToString()
        {
            return string.Format("[TutorialStep: Id={0}, Completed={1}]", Id, Completed);
        }
    }

    public class AchieveParams
    {
        public AchieveParams(Achieve target)
        {
            Target = target;
            // GetAchieveOrNull may return null, and the properties below read AchieveSL without
            // checking it.
            AchieveSL = ResourceManager.Instance.Achieves.GetAchieveOrNull(target.Key);
        }

        private Achieve Target { get; set; }

        public AchieveSL AchieveSL { get; private set; }

        /// <summary>
        /// A null value means the title has not been localized yet; Description below uses the same
        /// lazy pattern.
        /// </summary>
        private string _title;
        public string Title
        {
            get
            {
                if (_title == null)
                {
                    _title = Localization.instance.Get("#ACHIEVE_TITLE_" + AchieveSL.locId);
                }
                return _title;
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                if (_description == null)
                {
                    _description = Localization.instance.Get("#ACHIEVE_DESCRIPTION_" + AchieveSL.locId);
                }
                return _description;
            }
        }

        /// <summary>
        /// Joins a part for each nonzero reward with ", ", and each part carries bracketed color
        /// tags. For example, XP 50, gold 0 and silver 10 give two parts. The localized reward
        /// label is always prepended, even when every reward is zero.
        /// </summary>
        private string _rewardString;
        public string RewardString
        {
            get
            {
                if (_rewardString == null)
                {
                    _rewardString = string.Empty;
                    if (AchieveSL.rewardXP != 0)
                    {
                        _rewardString += "[ffffff]@ [094864]" + AchieveSL.rewardXP + "[3c351c]";
                    }
                    if (AchieveSL.rewardGold != 0)
                    {
                        if (!string.IsNullOrEmpty(_rewardString))
                        {
                            _rewardString += ", ";
                        }
                        _rewardString += "[ffffff]Â© [094864]" + AchieveSL.rewardGold + "[3c351c]";
                    }
                    if (AchieveSL.rewardSilver != 0)
                    {
                        if (!string.IsNullOrEmpty(_rewardString))
                        {
                            _rewardString += ", ";
                        }
                        _rewardString += "[ffffff]" + "Â®".Substring(1, 1) + " [094864]" + AchieveSL.rewardSilver + "[3c351c]";
                    }
                    _rewardString = "\n[8c1e11]" + Localization.instance.Get("#REWARD") + ":\n[3c351c]" + _rewardString;
                }
                return _rewardString;
            }
        }

        /// <summary>
        /// Not cached: the current Target.Progress is read on every access. For example, progress 3
        /// with a targetCount of 10 gives "3/10".
        /// </summary>
        public string ProgressString
        {
            get
            {
                return GetProgressString(Target.Progress);
            }
        }
		
        public string GetProgressString(int progress)
        {
            return progress + "/" + AchieveSL.targetCount;
        }
		
        public string BackgroundSpriteKey
        {
            get
            {
                // Background values 1 to 5 map to sprite names, and any other value yields an
                // empty string.
                switch (AchieveSL.bg)
                {
                    case 1: return "achiev_back_01";
                    case 2: return "achiev_back_02";
                    case 3: return "achiev_back_03";
                    case 4: return "achiev_back_04";
                    case 5: return "achiev_back_05";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Holds the value of the first prerequisite that has the Level category and the Equals
        /// type. It becomes empty when there is none, and because that empty string is non-null it
        /// is not recomputed.
        /// </summary>
        private string _levelEqualsPrerequisite;
        public string LevelEqualsPrerequisite
        {
            get
            {
                if (_levelEqualsPrerequisite == null)
                {
                    _levelEqualsPrerequisite = string.Empty;
                    foreach (var prereq in AchieveSL.prereqs)
                    {
                        if (prereq.category == AchievePrereqCategories.Level && prereq.type == AchievePrereqTypes.Equals)
                        {
                            _levelEqualsPrerequisite = prereq.val;
                            break;
                        }
                    }
                }
                return _levelEqualsPrerequisite;
            }
        }

        /// <summary>
        /// -1 marks an index that has not been computed yet. Achieves tied to a level sort by that
        /// Normal-mode level's index, and all others sort by locId parsed as an int, which throws
        /// if locId is not numeric.
        /// </summary>
        private int _sortIndex = -1;
        public int SortIndex
        {
            get
            {
                if (_sortIndex == -1)
                {
                    _sortIndex = 0;
                    if (!string.IsNullOrEmpty(LevelEqualsPrerequisite))
                    {
                        _sortIndex = ResourceManager.Instance.Levels.GetLevelWithKey(LevelEqualsPrerequisite, GameModes.Normal).index;
                    }
                    else
                    {
                        _sortIndex = int.Parse(AchieveSL.locId);
                    }
                }
                return _sortIndex;
            }
        }
    }
}
