using System;

namespace com.fenbenix.td.model
{
	/// <summary>
	/// Name of server properties for Profile Actions which assume to deal with object only.
	/// Used when processing object is absent
	/// See OnceActionProcessor.
	/// </summary>
	public static class Properties
	{
		//
		// Game properties
		//
		public const string ID = "Id";

		// Platform properties
		public const string LOGIN = "Login";

		// Friends properties
		public const string NAME = "Name";
		/// <summary>
		/// These strings are property keys shared with the server, so changing a value breaks
		/// matching with stored and server data.
		/// </summary>
		public const string AVATARURL = "AvatarURL";

		public const string LEVEL = "Level";
		public const string EXP = "Exp";

		public const string SCORE = "Score";

		// Position
		public const string POSITION = "Position";

		// Money
		public const string SILVER = "Silver";
		/// <summary>
		/// GOLD here and Gold in ModifierFieldTypes are separate names that only share text.
		/// </summary>
		public const string GOLD = "Gold";
		public const string REAL = "Real";


		// Cards
		public const string CARDLIMIT = "CardLimit";
		/// <summary>
		/// CARDCOUNT sits beside CARDLIMIT, which the ChangeCardLimit talent targets by name.
		/// </summary>
		public const string CARDCOUNT = "CardCount";

		// PrgressLevel
		public const string PROGRESSLEVEL = "ProgressLevel";

		// Collections
		public const string CURRENTCOLLECTION = "CurrentCollection";
		/// <summary>
		/// Collection keys have the same text as the CurrentCollection and BufferCollection parts
		/// in ProfileParts.
		/// </summary>
		public const string BUFFERCOLLECTION = "BufferCollection";

		// Talents
		public const string TALENTS = "Talents";

		// Shop
		public const string PERSONALSHOP = "PersonalShop";

		// TDForces
		public const string TOWERDECK = "TowerDeck";
		/// <summary>
		/// Deck keys have the same text as the TowerDeck and MagicDeck parts in ProfileParts.
		/// </summary>
		public const string MAGICDECK = "MagicDeck";

		// StoryLevels
		public const string STORYLEVELS = "StoryLevels";
		/// <summary>
		/// GRINDS is a single key, while ProfileParts splits grind data into four bits.
		/// </summary>
		public const string GRINDS = "Grinds";

		public const string ACHIEVES = "Achieves";
		/// <summary>
		/// FRIENDS has no matching ProfileParts bit.
		/// </summary>
		public const string FRIENDS = "Friends";

		// TutorialSteps
		public const string TUTORIALSTEPS = "TutorialSteps";

		//History states
		public const string NEWTALENTS = "NewTalents";

		// New collection
		public const string NEWCOLLECTION = "NewCollection";

		/// <summary>
		/// NEWSHOP is a history flag, like NEWTALENTS and NEWCOLLECTION above.
		/// </summary>
		public const string NEWSHOP = "NewShop";

		// Laste level and mode
		public const string LASTLEVEL = "LastLevel";
		/// <summary>
		/// LASTMODE sits next to LASTLEVEL and has the same text as the MODE statistics key's
		/// family.
		/// </summary>
		public const string LASTMODE = "LastMode";

		/// <summary>
		/// FIRSTPLAY marks the player's first game.
		/// </summary>
		public const string FIRSTPLAY = "FirstPlay";

		/// <summary>
		/// LOOT is the profile's loot entry.
		/// </summary>
		public const string LOOT = "Loot";

		/// <summary>
		/// DAILY is separate from DAILYPROGRESS below.
		/// </summary>
		public const string DAILY = "Daily";

		/// <summary>
		/// PREORDER is a profile property key.
		/// </summary>
		public const string PREORDER = "Preorder";

		/// <summary>
		/// LEVELUP has the same text as the LevelUp statistics reason.
		/// </summary>
		public const string LEVELUP = "LevelUp";

		// Daily reward
		public const string DAILYPROGRESS = "DailyProgress";

		//SyncHash
		public const string SYNCHASH = "SyncHash";

		/// <summary>
		/// Ключ карт/талантов
		/// </summary>
		public const string KEY = "Key";

		/// <summary>
		/// Категория карт
		/// </summary>
		public const string CATEGORY = "Category";

		/// <summary>
		/// Мощь карт
		/// </summary>
		public const string POWER = "Power";

		/// <summary>
		/// Бонус эволюции
		/// </summary>
		public const string EVOLBONUS = "EvolBonus";

		/// <summary>
		/// Уровень эволюции
		/// </summary>
		public const string EVOLLEVEL = "EvolLevel";

		/// <summary>
		/// Статус элеменета очереди верификации
		/// </summary>
		public const string STATUS = "Status";

		/// <summary>
		/// Параметр элеменета очереди верификации
		/// </summary>
		public const string PARAMS = "Params";

		/// <summary>
		/// Дата элеменета очереди верификации
		/// </summary>
		public const string DATE = "Date";


		//
		// Profile statistics
		//

		/// <summary>
		/// Ключ уровня
		/// </summary>
		public const string LEVELKEY = "LevelKey";
		/// <summary>
		/// Режим
		/// </summary>
		public const string MODE = "Mode";
		/// <summary>
		/// Побед
		/// </summary>
		public const string WINS = "Wins";
		/// <summary>
		/// Поражений
		/// </summary>
		public const string LOSES = "Loses";
		/// <summary>
		/// Количество игр
		/// </summary>
		public const string GAMESCOUNT = "GamesCount";
		/// <summary>
		/// Звезды
		/// </summary>
		public const string STARS = "Stars";

		/// <summary>
		/// LevelSL уровня
		/// </summary>
		public const string LEVELSL = "LevelSL";

		/// <summary>
		/// Индекс
		/// </summary>
		public const string INDEX = "Index";

		/// <summary>
		/// CARDID differs from KEY, which holds card and talent keys.
		/// </summary>
		public const string CARDID = "CardId";

		/// <summary>
		/// COMPLETED and PROGRESS are separate keys.
		/// </summary>
		public const string COMPLETED = "Completed";

		/// <summary>
		/// PROGRESS is a different key from PROGRESSLEVEL and DAILYPROGRESS.
		/// </summary>
		public const string PROGRESS = "Progress";

		/// <summary>
		/// LASTMODIFY is a last-change key, separate from DATE.
		/// </summary>
		public const string LASTMODIFY = "LastModify";

		/// <summary>
		/// TYPE, KIND and STATE share their text with the LootTypes, LootKinds and LootStates
		/// names.
		/// </summary>
		public const string TYPE = "Type";
		public const string KIND = "Kind";
		public const string DESCRIPTION = "Description";
		public const string STATE = "State";

		// Cards in shop
		public const string CARDS = "Cards";
	}
}
