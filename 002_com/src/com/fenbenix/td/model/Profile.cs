/*
 * Holds one player's saved state on top of Player: level, experience and currencies, card
 * collections, shops, two decks, talents, achievements, tutorial flags, friends and the last level
 * played. Most properties keep no field of their own and read and write their value by string key
 * through the inherited Get and Set; the numeric ones are wrapped in SecureInt32. The query
 * methods read these containers together with the inherited StoryLevels and the ResourceManager
 * and GlobalPreferences singletons. They answer questions about deck slots, shop contents, sell
 * and evolution checks, level navigation, which panels are open, and friend leaderboards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using com.fenbenix.td.core;
using com.fenbenix.objectmodel;
using com.fenbenix.td.achieve;
using com.fenbenix.td.transaction;


namespace com.fenbenix.td.model
{
	[UpdateHideProperty("NewShop", typeof(bool))]
	[UpdateHideProperty("LevelUp", typeof(bool))]
	[UpdateHideProperty("NewTalents", typeof(bool))]
	[UpdateHideProperty("NewCollection", typeof(bool))]
	[UpdateHideProperty("FirstPlay", typeof(bool))]    
    public class Profile : Player
    {
		/// <summary>
		/// Cache for AchievesByCategory, filled on its first read; nothing in this class clears or
		/// rebuilds it.
		/// </summary>
		private Dictionary<AchieveCategories, Achieve[]> _achievesByCategory;
		/// <summary>
		/// When true, TalentsOpened, CollectionOpened, ShopOpened and ForgeOpened return true
		/// whatever the progress level.
		/// </summary>
		public bool openAllPanels = false;

        /// <summary>
        /// Creates every container empty. Each updatable container is given the name of a member as
        /// a string.
        /// </summary>
        public Profile()
        {
            CurrentCollection = new UpdatableDictionary<string, Card>("Id");
            BufferCollection = new UpdatableDictionary<string, Card>("Id");
            Talents = new UpdatableDictionary<string, Talent>("Key");
            PersonalShop = new UpdatableDictionary<string, Card>("Id");
			// Both decks get CurrentCollection, so they must be built after it is assigned; before
			// that, the getter would still return null.
			TowerDeck = new Deck(CurrentCollection);
			MagicDeck = new Deck(CurrentCollection);
			Grinds = new UpdatableDictionary<GameModes, LevelStatistic>("Mode");            
            Achieves = new UpdatableDictionary<string, Achieve>("Key");
            Friends = new UpdatableDictionary<string, Player>("Id");
            TutorialSteps = new UpdatableDictionary<string, TutorialStep>("Id");
			// GeneralShop is a plain auto-property, so it is not stored through Set like the other
			// containers.
			GeneralShop = new Dictionary<string, Card>();
        }

        /// <summary>
        /// Stored under the key "Level" as a SecureInt32. A profile that has never set it reads as
        /// SecureInt32.One, while Exp and the currencies below default to SecureInt32.Zero.
        /// </summary>
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Level 
		{ 
			get 
			{
				return Get<SecureInt32>("Level", SecureInt32.One).Value;
			} 
			set 
			{
				// Each write stores a new SecureInt32 instead of changing the old one.
				Set("Level", new SecureInt32(value));
			} 
		}
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Exp 
		{ 
			get 
			{
				return Get<SecureInt32>("Exp", SecureInt32.Zero).Value;
			} 
			set 
			{
				Set("Exp", new SecureInt32(value));
			} 
		}
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Silver 
		{ 
			get 
			{
				return Get<SecureInt32>("Silver", SecureInt32.Zero).Value;
			} 
			set 
			{
				Set("Silver", new SecureInt32(value));
			} 
		}
        [UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int Gold
        { 
			get 
			{
				return Get<SecureInt32>("Gold", SecureInt32.Zero).Value;
			} 
			set 
			{
				Set("Gold", new SecureInt32(value));
			} 
		}
		[UpdateProperty(PropertyType = typeof(SecureInt32))]
		public int Real
		{ 
			get 
			{
				return Get<SecureInt32>("Real", SecureInt32.Zero).Value;
			} 
			set 
			{
				Set("Real", new SecureInt32(value));
			} 
		}
		[UpdateProperty(PropertyType = typeof(SecureInt32))]
        public int CardLimit 
		{ 
			get
			{
				return Get<SecureInt32>("CardLimit", SecureInt32.Zero).Value;
			} 
			set
			{
				Set("CardLimit", new SecureInt32(value));
			}		
		}
        /// <summary>
        /// Key of the furthest story level reached; an empty value or "Start" counts as index 0 in
        /// GetProgressLevelIndex and CompareLevels.
        /// </summary>
        [UpdateProperty]
        public string ProgressLevel 
		{ 
			get 
			{
				return Get<string>("ProgressLevel", String.Empty);
			} 
			set 
			{
				Set("ProgressLevel", value);
			} 
		}
		[UpdateProperty]
		public string LastLevel
		{

			get
			{
				return Get<string>("LastLevel", String.Empty);
			}
			set
			{
				Set("LastLevel", value);
			}
		}
		[UpdateProperty]
		public GameModes LastMode
		{
			get
			{
				return Get<GameModes>("LastMode", GameModes.Normal);
			}
			set
			{
				Set("LastMode", value);
			}
		}
		[UpdateProperty]
		public int DailyProgress
		{
			get
			{
				return Get<int>("DailyProgress", 0);
			}
			set
			{
				Set("DailyProgress", value);
			}
		}
		[UpdateProperty]
		public string SyncHash
		{
			get { return Get<string>("SyncHash", String.Empty); }
			set { Set("SyncHash", value); }
		}
        [UpdateProperty]
        public Loot Loot { get { return Get("Loot", null) as Loot; } set { Set("Loot", value); } }
		[UpdateProperty]
		public Loot Daily { get { return Get("Daily", null) as Loot; } set { Set("Daily", value); } }
        [UpdateProperty]
        public Loot Preorder { get { return Get("Preorder", null) as Loot; } set { Set("Preorder", value); } }       
        [UpdateProperty]
        public UpdatableDictionary<string, Card> CurrentCollection { get { return Get("CurrentCollection", null) as UpdatableDictionary<string, Card>; } set { Set("CurrentCollection", value); } }
        [UpdateProperty]
        public UpdatableDictionary<string, Card> BufferCollection { get { return Get("BufferCollection", null) as UpdatableDictionary<string, Card>; } set { Set("BufferCollection", value); } }
        [UpdateProperty]
        public UpdatableDictionary<string, Talent> Talents { get { return Get("Talents", null) as UpdatableDictionary<string, Talent>; } set { Set("Talents", value); } }
        [UpdateProperty]
        public UpdatableDictionary<string, Card> PersonalShop { get { return Get("PersonalShop", null) as UpdatableDictionary<string, Card>; } set { Set("PersonalShop", value); } }
		public Dictionary<string, Card> GeneralShop { get; set; }

        [UpdateProperty]
        public Deck TowerDeck { get { return Get("TowerDeck", null) as Deck; } set { Set("TowerDeck", value); } }
        [UpdateProperty]
        public Deck MagicDeck { get { return Get("MagicDeck", null) as Deck; } set { Set("MagicDeck", value); } }
        [UpdateProperty]
        public UpdatableDictionary<GameModes, LevelStatistic> Grinds { get { return Get("Grinds", null) as UpdatableDictionary<GameModes, LevelStatistic>; } set { Set("Grinds", value); } }
        [UpdateProperty]
        public UpdatableDictionary<string, Achieve> Achieves { get { return Get("Achieves", null) as UpdatableDictionary<string, Achieve>; } set { Set("Achieves", value); } }
		/// <summary>
		/// Groups the values of Achieves by their category. For example, A and B in category X and
		/// C in category Y give {X: [A, B], Y: [C]}. Because of the cache, achievements added after
		/// the first read are not included.
		/// </summary>
		public Dictionary<AchieveCategories, Achieve[]> AchievesByCategory
		{
			get
			{
				if(_achievesByCategory == null)
				{
					_achievesByCategory = Achieves.Values.GroupBy(a=>a.Params.AchieveSL.category).ToDictionary(g => g.Key, g => g.ToArray());
				}

				return _achievesByCategory;
			}
		}

		[UpdateProperty] 
		public UpdatableDictionary<string, Player> Friends {get {return Get("Friends", null) as UpdatableDictionary<string, Player>;} set {Set("Friends", value);}	}
        [UpdateProperty]
        public UpdatableDictionary<string, TutorialStep> TutorialSteps { get { return Get("TutorialSteps", null) as UpdatableDictionary<string, TutorialStep>; } set { Set("TutorialSteps", value); } }
		
		/// <summary>
		/// If any owned card has this key, the card's tutorial step is marked completed as a side
		/// effect. Otherwise the method falls back to that step, so a card that was owned once
		/// stays open after every copy is gone.
		/// </summary>
		public bool IsOpenCard(Cards key)
        {
            if (CurrentCollection.Values.Any(c => c.Key == key))
            {
                SetCardIsOpen(key);
                return true;
            }
            else
            {
                if (IsComletedTutorial(key.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the card key's name as the tutorial step id. Returns true only when this call is
        /// the one that first marks the step.
        /// </summary>
        public bool SetCardIsOpen(Cards key)
        {
            string id = key.ToString();
            if (!IsComletedTutorial(id))
            {
                SetComleteTutorial(id, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An id with no step counts as not completed.
        /// </summary>
        public bool IsComletedTutorial(string id)
        {
            if(TutorialSteps.ContainsKey(id))
                return TutorialSteps[id].Completed;
            return false;
        }

        /// <summary>
        /// Updates an existing step in place or adds a new one, so calling it twice with the same
        /// id never adds a duplicate.
        /// </summary>
        public void SetComleteTutorial(string id, bool completed)
        {
            if (TutorialSteps.ContainsKey(id))
            {
                TutorialSteps[id].Completed = completed;
            }
            else
            {
                TutorialSteps.Add(id, new TutorialStep() { Id = id, Completed = completed });
            }
        }

		/// <summary>
		/// Needs the target to be evolvable and a second evolvable card with the same Key but a
		/// different Id, so a single copy can never evolve.
		/// </summary>
		public bool CanEvolution(Card targetCard)
		{
			return targetCard.Params.CanBeEvol && CurrentCollection.Values.Any(c => c.Id != targetCard.Id && c.Key == targetCard.Key && c.Params.CanBeEvol);
		}

		public bool CanFuse(Card targetCard)
		{
			// True when another card shares the target's category, or when any Enchant card is
			// owned. The Enchant clause has no Id check, so an Enchant target counts itself.
			return CurrentCollection.Values.Any(c => (c.Params.Category == targetCard.Params.Category && c.Id != targetCard.Id) || c.Params.Category == CardCategories.Enchant);
		}

        public int GetCardCollectionSpace()
        {
            // Free collection slots; goes negative when the collection is over the limit, e.g.
            // CardLimit 50 and 52 cards give -2.
            return CardLimit - CurrentCollection.Count;
        }

		public bool CardInShop (Card targetCard)
		{
			// Looks up the card's Id in both shops; a card held in either counts.
			return PersonalShop.ContainsKey(targetCard.Id)  || GeneralShop.ContainsKey(targetCard.Id);
		}
        
		public bool CanSell(Card targetCard)
        {
			// Rarity must be at least Normal. If the card's data marks the last copy as permanent,
			// another card with the same Key (a different instance) must also be owned. Example:
			// with two copies either can be sold; with one it cannot.
			return targetCard.Params.Rarity >= CardRarity.Normal && (targetCard.Params.CardSL.lastIsPermanent ? CurrentCollection.Values.Any(c => c.Key == targetCard.Key && c != targetCard) : true);
        }

		public bool EnoughtMoneyToBuy(Card target)
        {
			// Compares the shop price with the matching balance.
			switch (target.Params.CurrencyInShop) 
			{
				case Currency.Gold: return target.Params.PriceInShop <= Gold;
				case Currency.Silver: return target.Params.PriceInShop <= Silver;
				case Currency.Real: return target.Params.PriceInShop <= Real;
			}
			// Any currency not listed above needs no balance.
			return true;
        }

        /// <summary>
        /// Experience totals follow an arithmetic series: level n needs a1 + (n-1)*d points times
        /// the multiplier. The return value is the total needed to finish the current level, and
        /// progress is the fraction of the current level already earned.
        /// </summary>
        public int ExpForNextLevel(out float progress)
        {
            int multiplayer = GlobalPreferences.Instance.GetValue("Multiplier").ToInt();
            int a1 = GlobalPreferences.Instance.GetValue("A1").ToInt();
            int d = GlobalPreferences.Instance.GetValue("D").ToInt();

            float exp = Exp;
            int level = Level;
            // The sum of the first level terms; the inner division is integer division, so an odd
            // numerator is rounded down. Example: a1=100, d=50, multiplier 1, level 3 gives
            // (200+100)/2*3 = 450.
            float current = (((2 * a1 + (level - 1) * d) / 2) * level) * multiplayer;
            // Subtracts this level's own term to get the total at which it began. In the example:
            // 450 - (100+100) = 250, so Exp 350 gives progress (350-250)/200 = 0.5.
            float limit = current - (a1 + d * (level - 1)) * multiplayer;
            progress = (exp - limit) / (current - limit); //% exp between limit levels;
            return (int)current;
        }

        /// <summary>
        /// Personal shop cards come first, then general shop cards, both filtered by category.
        /// OrderBy is stable, so cards with the same index keep personal before general. An Id
        /// present in both shops is returned twice.
        /// </summary>
        public Card[] GetShopCards(params CardCategories[] categories)
        {
			var personalCards = PersonalShop.Values.Where(c => categories.Contains(c.Params.Category));
			var generalCards = personalCards.Concat(GeneralShop.Values.Where(c => categories.Contains(c.Params.Category)));
			return generalCards.OrderBy(c => c.Params.CardSL.index).ToArray();
        }

        /// <summary>
        /// Returns null when the level lists no featured achievement at this index, or when its key
        /// is not among Achieves.
        /// </summary>
        public Achieve GetAchieveInLevel(LevelStatistic ls, int index)
        {
            if (ls.LevelSL.featuredAchieves != null && ls.LevelSL.featuredAchieves.Length > index)
            {
                Achieve ach = null;
                Achieves.TryGetValue(ls.LevelSL.featuredAchieves[index], out ach);
                return ach;
            }
            return null;
        }

        /// <summary>
        /// Keeps the level's listed order and quietly skips keys missing from Achieves.
        /// </summary>
        public IList<Achieve> GetAchievesInLevel(LevelStatistic ls)
        {
            List<Achieve> results = new List<Achieve>(2);
            if (ls.LevelSL.featuredAchieves != null && ls.LevelSL.featuredAchieves.Length > 0)
            {
                Achieve ach = null;
                foreach(string key in ls.LevelSL.featuredAchieves)
                {
                    if(Achieves.TryGetValue(key, out ach))
                    {
                        results.Add(ach);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Follows the deck's Order and skips empty slots. Returns null (not an empty array) for
        /// any category other than Tower or Magic.
        /// </summary>
        public Card[] GetCardsInDeck(CardCategories category)
        {
            IEnumerable<DeckSlot> slots = null;
            switch (category)
            {
                case CardCategories.Tower: slots = TowerDeck.Order; break;
				case CardCategories.Magic: slots = MagicDeck.Order; break;
            }
            if (slots != null)
            {
                return slots.Where(ds => ds.Card != null).Select(ds => ds.Card).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Counts filled slots across both decks.
        /// </summary>
        public int GetCardsCountInDeck()
        {
            int cnt = TowerDeck.Values.Where(ds => ds.Card != null).Count();
            cnt += MagicDeck.Values.Where(ds => ds.Card != null).Count();
            return cnt;
        }

		/// <summary>
		/// Looks up a slot by its index key; null for a missing index or an unsupported category.
		/// </summary>
		public DeckSlot GetDeckSlot(CardCategories category, int index)
        {
            DeckSlot slot = null;
            switch (category)
            {
                case CardCategories.Tower: TowerDeck.TryGetValue(index, out slot); break;
				case CardCategories.Magic: MagicDeck.TryGetValue(index, out slot); break;
            }
            return slot;
        }

        /// <summary>
        /// Matches by reference, so another copy of the same card does not count.
        /// </summary>
        public bool CardInDeck(Card card)
        {
			if (card.Params.Category == CardCategories.Magic)
            {
				return MagicDeck.Values.Any(d => d.Card == card);
            }
			else if (card.Params.Category == CardCategories.Tower)
            {
                return TowerDeck.Values.Any(d => d.Card == card);
            }            
            return false;
        }

        /// <summary>
        /// Matches by card key through the category from ResourceManager, so any copy of the card
        /// counts, unlike CardInDeck.
        /// </summary>
        public bool InDeck(Cards key)
        {
            CardCategories category = ResourceManager.Instance.GetCategory(key);
			if(category == CardCategories.Magic)
            {
				return MagicDeck.Values.Any(d => d.Card != null && d.Card.Key == key);
            }
			else if(category == CardCategories.Tower)
            {
                return TowerDeck.Values.Any(d => d.Card != null && d.Card.Key == key);
            }
            return false;
        }

        /// <summary>
        /// Returns the slot holding this exact card instance, or null.
        /// </summary>
        public DeckSlot GetDeckWithCard(Card card)
        {
            Deck deck = null;
			if (card.Params.Category == CardCategories.Magic)
            {
				deck = MagicDeck;
            }
			else if (card.Params.Category == CardCategories.Tower)
            {
                deck = TowerDeck;
            }
            if (deck != null)
            {
                foreach (DeckSlot ds in deck.Values)
                {
                    if (ds.Card == card) return ds;
                }
            }
            return null;
        }

		/// <summary>
		/// True if either deck has a slot worth filling.
		/// </summary>
		public bool EmptySlotsInDeck()
		{
			if(EmptySlotsInDeck(CardCategories.Tower))
				return true;
			if(EmptySlotsInDeck(CardCategories.Magic))
				return true;
			return false;
		}

        public bool EmptySlotsInDeck(CardCategories category)
        {
            // Any category other than Tower is treated as Magic here.
            Deck deck = category == CardCategories.Tower ? TowerDeck : MagicDeck;
            int cnt = deck.Values.Where(d => d.Card == null).Count();
            if (cnt > 0)
            {
                // it's no need increment deck if there are no unused cards
                int distincCards = CurrentCollection.Values.Where(c => c.Params.Category == category).Select(c => c.Key).Distinct().Count();
                // deck.Count - cnt is the number of filled slots. Example: 5 slots with 2 empty
                // means 3 filled; 4 distinct owned tower keys give true and 3 give false.
                return distincCards > deck.Count - cnt;
            }
            return false;
        }

        /// <summary>
        /// Tower slots 4 to 6 and Magic slots 1 to 2 are checked in order. The first mapped talent
        /// still at level 0 is returned, or null if none is left.
        /// </summary>
        public Talent GetTalentForAddDeckSlot(CardCategories category)
        {
            if (category == CardCategories.Tower)
            {
                Talent talent;
                for (int i = 4; i < 7; i++)
                {
                    talent = GetTalentForDeckSlot(category, i);
                    if (talent != null && talent.Level == 0)
                    {
                        return talent;
                    }
                }
            }
			else if (category == CardCategories.Magic)
            {
                Talent talent;
                for (int i = 1; i < 3; i++)
                {
                    talent = GetTalentForDeckSlot(category, i);
                    if (talent != null && talent.Level == 0)
                    {
                        return talent;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// TalentsNameTypes.MAX marks an index with no slot talent, and for that case null is
        /// returned. Otherwise the result is the first talent of the mapped type.
        /// </summary>
        public Talent GetTalentForDeckSlot(CardCategories category, int index)
        {
            TalentsNameTypes type = TalentsNameTypes.MAX;
            if (category == CardCategories.Tower)
            {
                if (index == 4) type = TalentsNameTypes.Open5TowerSlot;
                if (index == 5) type = TalentsNameTypes.Open6TowerSlot;
                if (index == 6) type = TalentsNameTypes.Open7TowerSlot;
            }
			else if (category == CardCategories.Magic)
            {
                if (index == 1) type = TalentsNameTypes.Open2MagicSlot;
                if (index == 2) type = TalentsNameTypes.Open3MagicSlot;
            }
            if (type != TalentsNameTypes.MAX) return Talents.Values.FirstOrDefault(t => t.TalentSL.type == type);
            return null;
        }

        /// <summary>
        /// Both keys are turned into Normal-mode level indexes, with empty or "Start" as 0. The
        /// result is negative, zero or positive like CompareTo.
        /// </summary>
        public int CompareLevels(string levelKey1, string levelKey2)
        {
            int k1 = string.IsNullOrEmpty(levelKey1) || levelKey1 == "Start" ? 0 : ResourceManager.Instance.Levels.GetLevelWithKey(levelKey1, GameModes.Normal).index;
			int k2 = string.IsNullOrEmpty(levelKey2) || levelKey2 == "Start" ? 0 : ResourceManager.Instance.Levels.GetLevelWithKey(levelKey2, GameModes.Normal).index;
            return k1.CompareTo(k2);
        }

        /// <summary>
        /// Random modes keep one statistic per mode in Grinds, and key is ignored. Story levels are
        /// indexed by key plus the mode's enum name, e.g. "Level01" with Normal gives
        /// "Level01Normal".
        /// </summary>
        public LevelStatistic GetLevelStatistic(string key, GameModes mode)
		{
			if (mode.IsRandom())
			{
				return Grinds.ContainsKey(mode) ? Grinds[mode] : null;
			}
			return StoryLevels[key + mode];
		}

        public int GetProgressLevelIndex()
        {
            string progress = ProgressLevel;
            if (string.IsNullOrEmpty(progress) || progress == "Start")
            {
                return 0;
            }
            return ResourceManager.Instance.Levels.GetLevelWithKey(progress, GameModes.Normal).index;
        }

		/// <summary>
		/// Stores the level's key and mode so GetLastLevel can find the same statistic again.
		/// </summary>
		public void SetLastLevel(LevelStatistic ls)
		{
			LastLevel = ls.LevelKey;
			LastMode = ls.Mode;
		}

		/// <summary>
		/// An empty LastLevel is replaced by "Level01" and written back before the lookup, so
		/// reading has a side effect the first time.
		/// </summary>
		public LevelStatistic GetLastLevel()
		{
			string lastLevel = LastLevel;
			if (string.IsNullOrEmpty(lastLevel))
			{
				lastLevel = "Level01";
				LastLevel = lastLevel;
			}
			return GetLevelStatistic(lastLevel, LastMode);
		}
        
		/// <summary>
		/// Same defaulting as GetLastLevel, but always looks up the Normal mode whatever LastMode
		/// holds.
		/// </summary>
		public LevelStatistic GetLastStoryLevel()
		{
			string lastLevel = LastLevel;
			if (string.IsNullOrEmpty(lastLevel))
			{
				lastLevel = "Level01";
				LastLevel = lastLevel;
			}
			return GetLevelStatistic(lastLevel, GameModes.Normal);
		}

        /// <summary>
        /// Random modes cycle Easy, Medium, Hard and back to Easy, keeping the key. Story mode
        /// returns the next index only if its status is above Locked, else null.
        /// </summary>
        public LevelStatistic GetNextOpenedLevel(LevelStatistic current)
        {
            if (current.Mode.IsRandom())
            {
                switch (current.Mode)
                {
					case GameModes.RandomEasy : return GetLevelStatistic(current.LevelKey, GameModes.RandomMedium);                    
					case GameModes.RandomMedium: return GetLevelStatistic(current.LevelKey, GameModes.RandomHard);
					case GameModes.RandomHard: return GetLevelStatistic(current.LevelKey, GameModes.RandomEasy);
                    default: return null;
                }
            }
            else
            {
				return StoryLevels.Values.FirstOrDefault(ls => ls.LevelSL.index == current.LevelSL.index + 1 && ls.Status > LevelStatistic.Statuses.Locked);
            }
        }

        /// <summary>
        /// Unlike GetNextOpenedLevel, this ignores the status, so a locked level can be returned.
        /// </summary>
        public LevelStatistic GetNextLevel(LevelStatistic current)
        {
            return StoryLevels.Values.FirstOrDefault(ls => ls.LevelSL.index == current.LevelSL.index + 1);
        }

        public LevelStatistic GetLevelByIndex(int index)
        {
            return StoryLevels.Values.FirstOrDefault(ls => ls.LevelSL.index == index);
        }

        /// <summary>
        /// The reverse of GetNextOpenedLevel: Easy goes back to Hard, and story mode looks one
        /// index lower.
        /// </summary>
        public LevelStatistic GetPrevOpenedLevel(LevelStatistic current)
        {
            if (current.Mode.IsRandom())
            {
                switch (current.Mode)
                {
					case GameModes.RandomEasy: return GetLevelStatistic(current.LevelKey, GameModes.RandomHard);                    
					case GameModes.RandomMedium: return GetLevelStatistic(current.LevelKey, GameModes.RandomEasy);
					case GameModes.RandomHard: return GetLevelStatistic(current.LevelKey, GameModes.RandomMedium);
                    default: return null;
                }
            }
            else
            {
				return StoryLevels.Values.FirstOrDefault(ls => ls.LevelSL.index == current.LevelSL.index - 1 && ls.Status > LevelStatistic.Statuses.Locked);
            }
        }

        /// <summary>
        /// True if any story level at or after the given level's index has at least one loss.
        /// </summary>
        public bool HasLossesAfter(string levelKey)
        {
			int index = ResourceManager.Instance.Levels.GetLevelWithKey(levelKey, GameModes.Normal).index;
            foreach (LevelStatistic ls in StoryLevels.Values)
            {
                if (ls.LevelSL.index >= index && ls.Loses > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Panels open at different progress indexes: talents at 1, collection at 3, forge at 4 and
        /// shop at 5.
        /// </summary>
        public bool TalentsOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 1;
        }

        public bool CollectionOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 3;
        }

        public bool ShopOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 5;
        }

        public bool ForgeOpened()
        {
            return openAllPanels || GetProgressLevelIndex() >= 4;
        }

        /// <summary>
        /// Only after a Lose or Exit. The story boss must have a status above the lowest value, and
        /// the last story level must be unwon and at or past the boss's index.
        /// </summary>
        public bool CanForgeHelpShow(GameStates lastResult)
        {
            if (lastResult == GameStates.Lose || lastResult == GameStates.Exit)
            {
				LevelStatistic boss = StoryLevels["Boss01" + GameModes.Normal];
                if (boss.Status > 0)
                {
                    LevelStatistic ls = GetLastStoryLevel();
                    if (ls.Wins == 0 && ls.LevelSL.index >= boss.LevelSL.index)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds rows from friends that have a statistic for this level, using their score on that
        /// level. The player is added only after at least one win.
        /// </summary>
        public PlayerScorePosition[] GetFriendLeaderboardInStoryLevel(string levelKey, GameModes mode, int maxLength)
        {
            List<PlayerScorePosition> friends = null;
            if (Friends.Count > 0)
            {
                friends = Friends.Values.Where(f => f.StoryLevels.ContainsKey(levelKey + mode))
                .Select(f => new PlayerScorePosition(f) { score = f.StoryLevels[levelKey + mode].Score }).ToList(); 
            }
            LevelStatistic ls = StoryLevels[levelKey + mode];
            if (ls.Wins > 0)
            {
                if (friends != null && friends.Count > 0)
                {
                    friends.Add(new PlayerScorePosition(this) { score = ls.Score });
                }
                else
                {
                    // With no friend rows, a player who has won gets a single row at position 1.
                    return new PlayerScorePosition[] { new PlayerScorePosition(this) { score = ls.Score, position = 1 } };
                }
            }
            else if (friends == null || friends.Count == 0)
            {
                return new PlayerScorePosition[0];
            }
            // Sorts by score from highest to lowest and gives positions starting at 1.
            friends.Sort((x, y) => -x.score.CompareTo(y.score));
            PlayerScorePosition thisProfile = null;
            for (int i = 0; i < friends.Count; i++)
            {
                friends[i].position = i + 1;
                // Remembers the player's row only when it falls outside the first maxLength rows.
                if (friends[i].id == Id && i >= maxLength)
                {
                    thisProfile = friends[i];
                }
            }
            // Puts the player's row in the last visible place while keeping its real position.
            // Example: maxLength 3 with the player ranked 5th shows positions 1, 2, 5.
            if (thisProfile != null) friends[maxLength - 1] = thisProfile;
            return friends.Take(maxLength).ToArray();
        }

		/// <summary>
		/// Ranks every friend plus the player by overall Score, highest first, with no length
		/// limit. List.Sort is not stable, so rows with equal scores may come in any order.
		/// </summary>
		public PlayerScorePosition[] GetFriendLeaderboard()
        {            
			List<PlayerScorePosition> friends = Friends.Values.Select(f => new PlayerScorePosition(f){score = f.Score}).ToList();
            friends.Add(new PlayerScorePosition(this) { score = Score });
			friends.Sort((x, y) => -x.score.CompareTo(y.score));
			for(int i = 0; i<friends.Count; i++)
            {
                friends[i].position = i + 1;
            }
            return friends.ToArray();
        }
    }
}
