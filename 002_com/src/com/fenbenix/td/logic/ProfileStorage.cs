/*
 * Stores a player's profile in PlayerPrefs as separately encrypted JSON parts and reads them back
 * as a DifferenceTreeNode tree. Init creates the shared Instance, whose key prefix and encryption
 * key every read and write uses, so it must run before any other call. Saving picks parts from a
 * ProfileParts flag set, either passed in directly or derived from a server action result. Each
 * selected part is rendered to JSON by the hand-built string writers below and stored under the
 * user key followed by the part's name. TryLoad reads the same keys, joins the parts under the
 * Main node and re-attaches each random grind mode's LevelSL, which is stored under a key of its
 * own.
 */
namespace com.fenbenix.td.logic
{
    using System;
    using System.Collections.Generic;
    using com.fenbenix.objectmodel;
    using com.fenbenix.td.core;
    using com.fenbenix.td.model;
    using com.fenbenix.td.transaction;
    using com.fenbenix.td.utils;
    using com.fenbenix.td.utils.xml;
    using JsonFx.Json;
    using System.Text;
    using UnityEngine;

    public class ProfileStorage
    {
        /// <summary>
        /// Prefix for every PlayerPrefs key. Concatenating an enum appends its name, so a user key
        /// "u1" gives "u1Main" for the main part and "u1RandomEasy" for the easy grind's LevelSL.
        /// </summary>
        private string _userKey;
        /// <summary>
        /// Key passed to SerializeUtility.Encrypt and Decrypt for every profile part; it is fixed
        /// at construction and never changes afterwards.
        /// </summary>
        private string _encryptKey;

        private ProfileStorage(string userKey)
        {
            _userKey                 = userKey;
            // MakeKey receives both the user key and the device's unique identifier, so the
            // encryption key depends on the pair of them and not on the user key alone.
            _encryptKey              = SerializeUtility.MakeKey(32, 'f', new[] { userKey, SystemInfo.deviceUniqueIdentifier });
        }

        public static void Init(string userKey)
        {
            // Replaces any earlier instance. Instance stays null until this runs, and callers such
            // as the action processors dereference it without a check.
            Instance = new ProfileStorage(userKey);
        }

        public static ProfileStorage Instance { get; private set; }

        /// <summary>
        /// The hash is stored in plain text, not through SetEncryptString, under the user key plus
        /// "ResetSyncHash". Passing null deletes the key, so GetResetSyncHash reports null again.
        /// </summary>
        public void SetResetSyncHash(string syncHash)
        {
            if (syncHash == null)
            {
                PlayerPrefs.DeleteKey(_userKey + "ResetSyncHash");
            }
            else
            {
                PlayerPrefs.SetString(_userKey + "ResetSyncHash", syncHash);
            }
        }

        /// <summary>
        /// Returns null both when no hash was ever stored and when it was removed by passing null
        /// to SetResetSyncHash.
        /// </summary>
        public string GetResetSyncHash()
        {
            if (PlayerPrefs.HasKey(_userKey + "ResetSyncHash"))
            {
                return PlayerPrefs.GetString(_userKey + "ResetSyncHash");
            }
            return null;
        }
        

        /// <summary>
        /// The Main key is the only presence check; once it exists, every other part is read and
        /// added as a child, and a part whose key is missing (a null deserialization result) is
        /// dropped, so it keeps the empty profile's default.
        /// </summary>
        public bool TryLoad(out DifferenceTreeNode diff)
        {
            // diff stays null whenever false is returned, so callers must check the result before
            // using diff.
            diff = null;
            if ( PlayerPrefs.HasKey( _userKey + ProfileParts.Main ) )
            {
                // Each part lives under its own key and is decrypted by GetEncryptString and
                // parsed on its own, in the order in which it is then added as a child.
                diff = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.Main ) ) ;
                var storyLevels     = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.StoryLevels ) ) ;
                diff.Children.Add( storyLevels ) ;
                var currentCollection = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.CurrentCollection) );
                diff.Children.Add(currentCollection);
                var bufferCollection = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.BufferCollection));
                diff.Children.Add(bufferCollection);
                var talents = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.Talents ) );
                diff.Children.Add(talents);
                var personalShop = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.PersonalShop) );
                diff.Children.Add(personalShop);
                var towerDeck = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.TowerDeck ) );
                diff.Children.Add(towerDeck);
                var magicDeck = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.MagicDeck ) );
                diff.Children.Add(magicDeck);
                var achieves = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.Achieves ) );
                diff.Children.Add(achieves);
                var tutorial = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.TutorialSteps ) );
                diff.Children.Add(tutorial);
                var grinds = SerializeUtility.JsonStr2Obj<DifferenceTreeNode>( GetEncryptString( _userKey + ProfileParts.GrindStatistics ) );
                diff.Children.Add(grinds);
                // Null parts are removed only after every add, so a missing part leaves no gap and
                // the remaining children keep their read order.
                diff.Children.RemoveAll(child => child == null);

                // This must run after grinds is read. grinds may be null here when its part is
                // missing, and FillLevelSLForGrind tolerates that. Each random mode's LevelSL
                // comes from the separate key that SaveProfile writes for it.
                FillLevelSLForGrind(grinds, GameModes.RandomEasy);
                FillLevelSLForGrind(grinds, GameModes.RandomHard);
                FillLevelSLForGrind(grinds, GameModes.RandomMedium);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a LevelSL child to the node that GetParentNodeForChild returns for a "Mode" child
        /// carrying this mode's name. The child's Data is the raw decrypted JSON string, not
        /// parsed, and is null when the mode's key is absent. Nothing is added if grinds is null or
        /// no matching node is found.
        /// </summary>
        private void FillLevelSLForGrind(DifferenceTreeNode grindsNode, GameModes mode)
        {
            var parentNode = grindsNode != null ? grindsNode.GetParentNodeForChild("Mode", mode.ToString()) : null;
            if (parentNode != null)
            {
                parentNode.Children.Add(
                    new DifferenceTreeNode
                    {
                        Name = "LevelSL",
                        Data = LoadGrindLevelSL(mode)
                    });
            }
        }

        /// <summary>
        /// Reads the LevelSL stored under the user key plus the mode name, for example
        /// "u1RandomHard". A non-random mode returns null without touching PlayerPrefs.
        /// </summary>
        private string LoadGrindLevelSL(GameModes mode)
        {
            if (mode.IsRandom())
            {
                return GetEncryptString(_userKey + mode);
            }

            return null;
        }

        /// <summary>
        /// Always saves from ProfileManager.Instance.Profile, so that profile must already hold the
        /// state to be written.
        /// </summary>
        public void SaveCurrentProfile(ProfileParts part)
        {
            SaveProfile( part, ProfileManager.Instance.Profile );
        }

        /// <summary>
        /// Picks the parts to write from a server action result. A full profile fetch, online or
        /// offline, writes every part. Any other result with a model diff writes Main plus the
        /// parts its diff names. Otherwise parts stays None.
        /// </summary>
        public void SaveCurrentProfile(ServerActionResult actionResult)
        {
            var parts = ProfileParts.None;
            if (actionResult.Type == ServerActionTypes.GetProfile ||
                actionResult.Type == ServerActionTypes.OfflineGetProfile)
            {
                parts = ProfileParts.All;
                // Achieves and talents are fixed against the resource definitions before saving,
                // so the stored copy already includes those fixes.
                ProfileHelper.FixAchieves(ProfileManager.Instance.Profile, ResourceManager.Instance.Achieves);
                ProfileHelper.FixTalents( ProfileManager.Instance.Profile, ResourceManager.Instance.Talents );
            }
            else if (actionResult.ModelDiff != null)
            {
                // Main is written for every diff, even when only a nested part changed.
                parts = ProfileParts.Main;
                
                // Each check asks the diff for a named node, with 1 as ContainesNode's second
                // argument. For example, a diff touching CurrentCollection and TowerDeck gives
                // Main | CurrentCollection | TowerDeck.
                if (actionResult.ModelDiff.ContainesNode("CurrentCollection", 1))
                {
                    parts |= ProfileParts.CurrentCollection;
                }
                if (actionResult.ModelDiff.ContainesNode("BufferCollection", 1))
                {
                    parts |= ProfileParts.BufferCollection;
                }
                if (actionResult.ModelDiff.ContainesNode("Achieves", 1))
                {
                    parts |= ProfileParts.Achieves;
                }
                if (actionResult.ModelDiff.ContainesNode( "Talents", 1 ))
                {
                    parts |= ProfileParts.Talents;
                }
                if (actionResult.ModelDiff.ContainesNode("StoryLevels", 1))
                {
                    parts |= ProfileParts.StoryLevels;
                }
                if (actionResult.ModelDiff.ContainesNode("PersonalShop", 1))
                {
                    parts |= ProfileParts.PersonalShop;
                }
                if (actionResult.ModelDiff.ContainesNode("TowerDeck", 1))
                {
                    parts |= ProfileParts.TowerDeck;
                }
                if (actionResult.ModelDiff.ContainesNode("MagicDeck", 1))
                {
                    parts |= ProfileParts.MagicDeck;
                }
                if (actionResult.ModelDiff.ContainesNode("TutorialSteps", 1))
                {
                    parts |= ProfileParts.TutorialSteps;
                }
                if (actionResult.ModelDiff.ContainesNode("Grinds", 1))
                {
                    parts |= ProfileParts.Grinds;
                }
            }
            SaveCurrentProfile(parts);
        }

        /// <summary>
        /// Renders every selected part to JSON first, then encrypts each one and writes it under
        /// the user key plus the part's name. Parts that are not selected keep whatever was stored
        /// before.
        /// </summary>
        public void SaveProfile( ProfileParts part, Profile profile )
        {
            var partsForSaving = new Dictionary<string, string>();
            if ((part & ProfileParts.Main) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.Main, GetMainPartString(profile));
            }
            if ((part & ProfileParts.StoryLevels) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.StoryLevels, GetStoryLevelsPartString(profile));
            }
            if ((part & ProfileParts.CurrentCollection) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.CurrentCollection, GetCurrentCollectionPartString(profile));
            }
            if ((part & ProfileParts.BufferCollection) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.BufferCollection, GetBufferCollectionPartString(profile));
            }
            if ((part & ProfileParts.Talents) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.Talents, GetTalentsPartString(profile));
            }
            if ((part & ProfileParts.PersonalShop) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.PersonalShop, GetPersonalShopPartString(profile));
            }
            if ((part & ProfileParts.TowerDeck) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.TowerDeck, GetDeckPartString(profile, CardCategories.Tower));
            }
            if ((part & ProfileParts.MagicDeck) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.MagicDeck, GetDeckPartString(profile, CardCategories.Magic));
            }
            if ((part & ProfileParts.Achieves) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.Achieves, GetAchievesPartString(profile));
            }
            if ((part & ProfileParts.TutorialSteps) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.TutorialSteps, GetTutorialStepsPartString(profile));
            }
            if ((part & ProfileParts.GrindStatistics) != 0)
            {
                partsForSaving.Add(_userKey + ProfileParts.GrindStatistics, GetGrindStatisticsPartString(profile));
            }
            // The three grind LevelSL flags are stored under game mode names, not ProfileParts
            // names, matching the keys that TryLoad and Clear use. When the profile has no grind
            // for a mode, an empty string is written; SetEncryptString stores it unencrypted and
            // GetEncryptString returns it unchanged.
            if ((part & ProfileParts.GrindLevelSLEasy) != 0)
            {
                partsForSaving.Add(_userKey + GameModes.RandomEasy, GetGrindLevelSLPartString(profile, GameModes.RandomEasy));
            }
            if ((part & ProfileParts.GrindLevelSLMedium) != 0)
            {
                partsForSaving.Add(_userKey + GameModes.RandomMedium, GetGrindLevelSLPartString(profile, GameModes.RandomMedium));
            }
            if ((part & ProfileParts.GrindLevelSLHard) != 0)
            {
                partsForSaving.Add(_userKey + GameModes.RandomHard, GetGrindLevelSLPartString(profile, GameModes.RandomHard));
            }

            if (partsForSaving.Count > 0)
            {
                foreach (var pair in partsForSaving)
                {
                    SetEncryptString(pair.Key, pair.Value);
                }
            }
        }

        

        /// <summary>
        /// The grinds' LevelSL are deleted under the GameModes names that SaveProfile stores them
        /// under.
        /// </summary>
        public void Clear()
        {
            // Removes each part key that SaveProfile writes. The reset sync hash key is not
            // touched here.
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.Main);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.StoryLevels);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.CurrentCollection);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.BufferCollection);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.Talents);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.PersonalShop);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.TowerDeck);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.MagicDeck);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.Achieves);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.TutorialSteps);
            PlayerPrefs.DeleteKey(_userKey + ProfileParts.GrindStatistics);
            PlayerPrefs.DeleteKey(_userKey + GameModes.RandomEasy);
            PlayerPrefs.DeleteKey(_userKey + GameModes.RandomMedium);
            PlayerPrefs.DeleteKey(_userKey + GameModes.RandomHard);
        }

        /// <summary>
        /// Returns null when the key is absent, and returns an empty value unchanged because
        /// SetEncryptString writes empty strings without encrypting them. Any other value is
        /// decrypted with _encryptKey.
        /// </summary>
        public string GetEncryptString( string key )
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return null;
            }
            var str = PlayerPrefs.GetString(key);
            if (string.IsNullOrEmpty(str)) return str;

            str = SerializeUtility.Decrypt(str, _encryptKey );

            return str ;
        }

        /// <summary>
        /// Null or empty strings are written as they are, so GetEncryptString can return them
        /// without decrypting. Everything else is encrypted with _encryptKey first.
        /// </summary>
        public void SetEncryptString( string key, string str )
        {
            var encstr = string.IsNullOrEmpty(str) ? str : SerializeUtility.Encrypt(str, _encryptKey );
            
            PlayerPrefs.SetString(key, encstr);
        }

        /// <summary>
        /// Builds a single JSON document for the whole profile: a Profile node whose children are
        /// the main properties followed by every part node, in the same order TryLoad attaches
        /// them. Grind LevelSL values are not included.
        /// </summary>
        public string GetProfileString(Profile profile)
        {
            var builder = new StringBuilder();
            // true leaves a comma after the Daily loot entry, because the part nodes appended next
            // continue the same children array.
            StartMainPart(profile, builder, true);
            builder.Append(GetStoryLevelsPartString(profile));
            builder.Append(",");
            builder.Append(GetCurrentCollectionPartString(profile));
            builder.Append(",");
            builder.Append(GetBufferCollectionPartString(profile));
            builder.Append(",");
            builder.Append(GetTalentsPartString(profile));
            builder.Append(",");
            builder.Append(GetPersonalShopPartString(profile));
            builder.Append(",");
            builder.Append(GetDeckPartString(profile, CardCategories.Tower));
            builder.Append(",");
            builder.Append(GetDeckPartString(profile, CardCategories.Magic));
            builder.Append(",");
            builder.Append(GetAchievesPartString(profile));
            builder.Append(",");
            builder.Append(GetTutorialStepsPartString(profile));
            builder.Append(",");
            builder.Append(GetGrindStatisticsPartString(profile));
            // Closes the children array and the Profile object that StartMainPart opened.
            builder.Append("]}");
            return builder.ToString();
        }
        
        /// <summary>
        /// Writes the opening of the Profile node and its scalar and loot children, leaving the
        /// children array open for the caller to close. The coma flag decides only whether a comma
        /// follows the final Daily entry.
        /// </summary>
        private void StartMainPart(Profile profile, StringBuilder sb, bool coma)
        {
            sb.Append("{\"name\":\"Profile\",\"children\":[");
            AppendProperty("Id", profile.Id, sb, true);
            AppendProperty("Name", profile.Name, sb, true);
            AppendProperty("AvatarURL", profile.AvaratURL, sb, true);
            AppendProperty("Score", profile.Score.ToString(), sb, true);
            AppendProperty("Level", profile.Level.ToString(), sb, true);            
            AppendProperty("Exp", profile.Exp.ToString(), sb, true);
            AppendProperty("Silver", profile.Silver.ToString(), sb, true);
            AppendProperty("Gold", profile.Gold.ToString(), sb, true);
            AppendProperty("Real", profile.Real.ToString(), sb, true);
            AppendProperty("CardLimit", profile.CardLimit.ToString(), sb, true);
            AppendProperty("ProgressLevel", profile.ProgressLevel, sb, true);
            AppendProperty("DailyProgress", profile.DailyProgress.ToString(), sb, true);
            AppendProperty("SyncHash", profile.SyncHash, sb, true);
            AppendProperty("LastLevel", profile.LastLevel, sb, true);
            AppendProperty("LastMode", profile.LastMode.ToString(), sb, true);
            // These four flags and LevelUp are read through profile.Get with a second argument per
            // name (true for the four, false for LevelUp) rather than through typed properties.
            AppendProperty("NewTalents", profile.Get("NewTalents", true).ToString(), sb, true);
            AppendProperty("NewCollection", profile.Get("NewCollection", true).ToString(), sb, true);
            AppendProperty("NewShop", profile.Get("NewShop", true).ToString(), sb, true);
            AppendProperty("FirstPlay", profile.Get("FirstPlay", true).ToString(), sb, true);
            AppendProperty("LevelUp", profile.Get("LevelUp", false).ToString(), sb, true);
            AppendLoot("Loot", profile.Loot, sb, true);
            AppendLoot("Preorder", profile.Preorder, sb, true);
            AppendLoot("Daily", profile.Daily, sb, coma);
        }

        /// <summary>
        /// Writes the Main part on its own: no comma after Daily, then the array and object are
        /// closed. Unlike the other parts, this node carries no action.
        /// </summary>
        private string GetMainPartString(Profile profile)
        {
            var sb = new StringBuilder();
            StartMainPart(profile, sb, false);
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// Writes one LevelStatistic per story level and skips Closed ones. The part node carries
        /// action Update.
        /// </summary>
        private string GetStoryLevelsPartString(Profile profile)
        {
            var sb = new StringBuilder();
            sb.Append("{\"name\":\"StoryLevels\",\"action\":\"Update\",\"children\":[");
            var firstRecord = true;
            foreach (var stat in profile.StoryLevels.Values)
            {
                if (stat.Status == LevelStatuses.Closed)
                {
                    continue;
                }
                // The comma is written before each record except the first one actually written,
                // so skipped Closed levels never leave a stray comma. For levels [Closed, Open,
                // Open] the output is {open1},{open2}.
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"LevelStatistic\",\"children\":[");
                AppendProperty("LevelKey", stat.LevelKey, sb, true);
                AppendProperty("Mode", stat.Mode.ToString(), sb, true);
                AppendProperty("Score", stat.Score.ToString(), sb, true);
                AppendProperty("Wins", stat.Wins.ToString(), sb, true);
                AppendProperty("Loses", stat.Loses.ToString(), sb, true);
                AppendProperty("GamesCount", stat.GamesCount.ToString(), sb, true);
                AppendProperty("Stars", stat.Stars.ToString(), sb, true);
                AppendProperty("Status", stat.Status.ToString(), sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// The current collection, buffer collection and personal shop parts all go through
        /// AppendCards, with action Set and no trailing comma.
        /// </summary>
        private string GetCurrentCollectionPartString( Profile profile )
        {
            var sb = new StringBuilder();
            AppendCards("CurrentCollection", profile.CurrentCollection.Values, sb, false);
            return sb.ToString();
        }

        private string GetBufferCollectionPartString( Profile profile )
        {
            var sb = new StringBuilder();
            AppendCards("BufferCollection", profile.BufferCollection.Values, sb, false);
            return sb.ToString();
        }

        /// <summary>
        /// Talents, like StoryLevels and Achieves, use action Update. Decks, card collections,
        /// tutorial steps and grinds use Set.
        /// </summary>
        private string GetTalentsPartString(Profile profile)
        {
            var sb = new StringBuilder();
            sb.Append("{\"name\":\"Talents\",\"action\":\"Update\",\"children\":[");
            var firstRecord = true;
            foreach (var t in profile.Talents.Values)
            {
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"Talent\",\"children\":[");
                AppendProperty("Key", t.Key, sb, true);
                AppendProperty("Level", t.Level.ToString(), sb, true);
                AppendProperty("Status", t.Status.ToString(), sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            return sb.ToString();
        }

        private string GetPersonalShopPartString(Profile profile)
        {
            var sb = new StringBuilder();
            AppendCards("PersonalShop", profile.PersonalShop.Values, sb, false);
            return sb.ToString();
        }

        /// <summary>
        /// Any category other than Tower is written as MagicDeck from the magic deck. Both calls in
        /// this class pass either Tower or Magic.
        /// </summary>
        private string GetDeckPartString(Profile profile, CardCategories category)
        {
            var sb = new StringBuilder();
            sb.Append("{\"name\":\"");
            sb.Append(category == CardCategories.Tower ? "TowerDeck" : "MagicDeck");
            sb.Append("\",\"action\":\"Set\",\"children\":[");
            var slots = category == CardCategories.Tower ? profile.TowerDeck.Values : profile.MagicDeck.Values;
            var firstRecord = true;
            // Slots are written in the order the deck dictionary yields them, each with its Index,
            // so order in the output does not carry the slot position.
            foreach (var slot in slots)
            {
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"Slot\",\"children\":[");
                AppendProperty("Index", slot.Index.ToString(), sb, true);
                AppendProperty("CardId", slot.CardId, sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            return sb.ToString();
        }

        private string GetAchievesPartString(Profile profile)
        {
            var sb = new StringBuilder();
            sb.Append("{\"name\":\"Achieves\",\"action\":\"Update\",\"children\":[");
            var firstRecord = true;
            foreach (var a in profile.Achieves.Values)
            {
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"Achieve\",\"children\":[");
                AppendProperty("Key", a.Key, sb, true);
                AppendProperty("Progress", a.Progress.ToString(), sb, true);
                AppendProperty("LastModify", a.LastModify.ToString(), sb, true);
                AppendProperty("Completed", a.Completed.ToString(), sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            return sb.ToString();
        }

        private string GetTutorialStepsPartString(Profile profile)
        {
            var sb = new StringBuilder();
            sb.Append("{\"name\":\"TutorialSteps\",\"action\":\"Set\",\"children\":[");
            var firstRecord = true;
            foreach (var t in profile.TutorialSteps.Values)
            {
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"Step\",\"children\":[");
                AppendProperty("Id", t.Id, sb, true);
                AppendProperty("Completed", t.Completed.ToString(), sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// Written under the name Grinds with action Set, and Closed grinds are skipped using the
        /// same comma handling as story levels. LevelSL is left out here; SaveProfile stores it per
        /// random mode and TryLoad re-attaches it.
        /// </summary>
        private string GetGrindStatisticsPartString(Profile profile )
        {
            var sb = new StringBuilder();
            sb.Append("{\"name\":\"Grinds\",\"action\":\"Set\",\"children\":[");
            var firstRecord = true;
            foreach (var stat in profile.Grinds.Values)
            {
                if (stat.Status == LevelStatuses.Closed)
                {
                    continue;
                }
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"LevelStatistic\",\"children\":[");
                AppendProperty("LevelKey", stat.LevelKey, sb, true);
                AppendProperty("Mode", stat.Mode.ToString(), sb, true);
                AppendProperty("Score", stat.Score.ToString(), sb, true);
                AppendProperty("Wins", stat.Wins.ToString(), sb, true);
                AppendProperty("Loses", stat.Loses.ToString(), sb, true);
                AppendProperty("GamesCount", stat.GamesCount.ToString(), sb, true);
                AppendProperty("Stars", stat.Stars.ToString(), sb, true);
                AppendProperty("Status", stat.Status.ToString(), sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the mode's LevelSL with Obj2JsonStr. A non-random mode, or one missing from
        /// profile.Grinds, yields an empty string, which SaveProfile still writes.
        /// </summary>
        private string GetGrindLevelSLPartString(Profile profile, GameModes mode )
        {
            LevelStatistic levelStat;

            if (mode.IsRandom() && profile.Grinds.TryGetValue(mode, out levelStat))
            {
                return SerializeUtility.Obj2JsonStr(levelStat.LevelSL);
            }

            return string.Empty;
        }

        /// <summary>
        /// The data is JSON-escaped before it is inserted, so quotes, backslashes and control
        /// characters in a value keep the JSON valid.
        /// </summary>
        private void AppendProperty(string name, string data, StringBuilder sb, bool coma )
        {
            // Each property becomes an object with a name and a data field. Null data appends
            // nothing, so it is stored as "". The name is written unescaped; every call here
            // passes a plain literal.
            sb.Append("{\"name\":\"");
            sb.Append(name);
            sb.Append("\",\"data\":\"");
            sb.Append(EscapeJson(data));
            sb.Append("\"}");
            // coma adds a separator for the next sibling, and callers pass false for the last
            // property of an object.
            if (coma)
            {
                sb.Append(",");
            }
        }

        private static string EscapeJson(string data)
        {
            if (string.IsNullOrEmpty(data)) return data;
            var sb = new StringBuilder(data.Length);
            foreach (var c in data)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null loot is written as a node with action Remove and no children. Otherwise the node
        /// holds the loot's properties and its cards as a nested Cards node. coma controls the
        /// separator after the whole node, as in AppendProperty.
        /// </summary>
        private void AppendLoot( string name, Loot loot, StringBuilder sb, bool coma )
        {
            sb.Append("{\"name\":\"");
            sb.Append(name);
            if (loot == null)
            {
                sb.Append("\",\"action\":\"Remove\"}");
            }
            else
            {
                sb.Append("\",\"children\":[");
                AppendProperty("Description", loot.Description, sb, true);
                AppendProperty("Kind", loot.Kind.ToString(), sb, true);
                AppendProperty("Type", loot.Type.ToString(), sb, true);
                AppendProperty("State", loot.State.ToString(), sb, true);
                AppendCards("Cards", loot.Cards.Values, sb, false);
                sb.Append("]}");
            }
            if (coma)
            {
                sb.Append(",");
            }
        }

        /// <summary>
        /// Writes a Set node with one Card object per card; an empty sequence gives an empty
        /// children array.
        /// </summary>
        private void AppendCards(string name, IEnumerable<Card> cards, StringBuilder sb, bool coma )
        {
            sb.Append("{\"name\":\"");
            sb.Append(name);
            sb.Append("\",\"action\":\"Set\",\"children\":[");
            var firstRecord = true;
            foreach (var o in cards)
            {
                if (!firstRecord)
                {
                    sb.Append(",");
                }
                sb.Append("{\"name\":\"Card\",\"children\":[");
                AppendProperty("Id", o.Id, sb, true );
                AppendProperty("Key", o.Key.ToString(), sb, true);
                AppendProperty("EvolLevel", o.EvolLevel.ToString(), sb, true);
                // The Power property is written from FuseLevel, so the stored name differs from
                // the card member it comes from.
                AppendProperty("Power", o.FuseLevel.ToString(), sb, true);
                AppendProperty("EvolBonus", o.EvolBonus.ToString(), sb, true);
                AppendProperty("Date", o.Date.ToString(), sb, true);
                AppendProperty("Status", o.Status.ToString(), sb, false);
                sb.Append("]}");
                firstRecord = false;
            }
            sb.Append("]}");
            if (coma)
            {
                sb.Append(",");
            }
        }
    }
}
