/*
 * Player state lives in the base object's keyed store; each property reads and writes its own key
 * and supplies a default when that key is absent.
 */
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
    public class Player : DynamicObservableObject
    {
        public Player()
        {
            // Entries are keyed by a node's LevelKey data joined with its Mode data, so one level
            // can hold a separate statistic for each mode.
            StoryLevels = new UpdatableDictionary<string, LevelStatistic>(
                node => node["LevelKey"].Data + node["Mode"].Data);
        }

        [UpdateProperty]
        public string Id
        {
            get { return Get("Id", string.Empty); }
            set { Set("Id", value); }
        }

        [UpdateProperty]
        public string Name
        {
            get { return Get("Name", string.Empty); }
            set { Set("Name", value); }
        }

        [UpdateProperty]
        public string AvaratURL
        {
            // The store key is "AvatarURL", which differs from the property name.
            get { return Get("AvatarURL", string.Empty); }
            set { Set("AvatarURL", value); }
        }

        /// <summary>
        /// The value is stored as a SecureInt32 and converted to or from int in the accessors, so
        /// an unset score reads as zero.
        /// </summary>
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Score
        {
            get { return Get<SecureInt32>("Score", SecureInt32.Zero).Value; }
            set { Set("Score", new SecureInt32(value)); }
        }

        [UpdateProperty]
        public UpdatableDictionary<string, LevelStatistic> StoryLevels
        {
            // The as cast yields null when the entry is missing or holds another type.
            get { return Get("StoryLevels", null) as UpdatableDictionary<string, LevelStatistic>; }
            set { Set("StoryLevels", value); }
        }
    }
}
