/*
 * Declares the shared enums, preference keys, delegates, interop struct and interfaces that the
 * rest of the game builds on: debug commands, UI and tutorial states, tween settings, callbacks
 * for a native view bridge, achievement rules, ability and modifier contracts, and the card
 * catalogue. None of it runs logic. Other code relies on the exact numbers and XML names kept
 * here. Reordering implicitly numbered members or editing an XmlEnum string therefore changes what
 * stored data and native callers mean. Several enums line up by value, notably CardCategories with
 * Cards and DisableCondition with Direction.
 */
using System;

/// <summary>
/// The members have no explicit numbers, so each takes its position from 0. XML serialization reads
/// and writes the XmlEnum text, not the member name, and here the two match. MAX sits last, so its
/// value, 21, equals the number of commands before it; a new command placed before MAX raises it by
/// one.
/// </summary>
[System.Serializable]
public enum Order{
	[System.Xml.Serialization.XmlEnumAttribute("addgold")] addgold,
	[System.Xml.Serialization.XmlEnumAttribute("standardset")] standardset,
	[System.Xml.Serialization.XmlEnumAttribute("addsilver")] addsilver,
	[System.Xml.Serialization.XmlEnumAttribute("addprime")] addprime,
	[System.Xml.Serialization.XmlEnumAttribute("activerecharge")] activerecharge,
	[System.Xml.Serialization.XmlEnumAttribute("openlevel")] openlevel,
	[System.Xml.Serialization.XmlEnumAttribute("addexpa")] addexpa,
	[System.Xml.Serialization.XmlEnumAttribute("winlevel")] winlevel,
	[System.Xml.Serialization.XmlEnumAttribute("openallpanel")] openallpanel,
	[System.Xml.Serialization.XmlEnumAttribute("killall")] killall,
	[System.Xml.Serialization.XmlEnumAttribute("restart")] restart,
	[System.Xml.Serialization.XmlEnumAttribute("addcard")] addcard,
	[System.Xml.Serialization.XmlEnumAttribute("collectionlimit")] collectionlimit,
	[System.Xml.Serialization.XmlEnumAttribute("freecamera")] freecamera,
	[System.Xml.Serialization.XmlEnumAttribute("loselevel")] loselevel,
	[System.Xml.Serialization.XmlEnumAttribute("newname")] newname,
	[System.Xml.Serialization.XmlEnumAttribute("connect")] connect,
	[System.Xml.Serialization.XmlEnumAttribute("saveprofile")] saveprofile,
	[System.Xml.Serialization.XmlEnumAttribute("openallitemencyclopedia")] openallitemencyclopedia,
	[System.Xml.Serialization.XmlEnumAttribute("updatespecialoffer")] updatespecialoffer,
	[System.Xml.Serialization.XmlEnumAttribute("resetachieves")] resetachieves,
	[System.Xml.Serialization.XmlEnumAttribute("MAX")] MAX,
};
/// <summary>
/// Numbering starts at 1, so default(Platform), which is 0, matches no member, and an unset field
/// can be told apart from every real platform.
/// </summary>
public enum Platform {
	iPhone = 1,
	WebPlayer = 2,
	iPad = 3,
	iPhoneRetina = 4,
	Standalone = 5,
	Android = 6,
	FlashPlayer = 7,
	NaCl = 8,
	StandaloneDebug = 9,
	WebPlayerDebug = 10,
};
/// <summary>
/// These are lookup keys for stored preferences and tuning values. Because they are const, each
/// string is copied into every assembly that uses it at compile time, so changing a key's text
/// means rebuilding those users. Renaming only the constant leaves the stored key untouched.
/// </summary>
public static class PreferenceNames {
	public const string DEBUG = "debug";
	public const string MAJOR_VERSION = "majorVersion";
	public const string MINOR_VERSION = "minorVersion";
	public const string BUILD_VERSION = "buildVersion";
	public const string LOCALE = "locale";
	public const string ASSET_BUNDLE_URL = "assetBundleURL";
	public const string ASSET_BUNDLE_DEBUG_URL = "assetBundleDebugURL";
	public const string SERVER_URL = "serverUrl";
	public const string GAME_OVER_DELAY = "gameOverDelay";
	public const string WAVES_LIMIT = "wavesLimit";
	public const string PATH_HINTS_SPEED = "pathHintsSpeed";
	public const string HINTS_DELAY = "hintsDelay";
	public const string NEXT_WAVE_BONUS = "nextWaveBonus";
	public const string HOLD_DELAY = "holdDelay";
	public const string SALE_PERCENT = "salePercent";
	public const string DECK_PANEL_ACTIVATE_TIMEOUT = "deckPanelActivateTimeout";
	public const string GLOBAL_MAGIC_COOLDOWN = "globalMagicCooldown";
	public const string UPKEEP_1_COUNT = "upkeep1Count";
	public const string UPKEEP_2_COUNT = "upkeep2Count";
	public const string UPKEEP_1_PERCENT = "upkeep1Percent";
	public const string UPKEEP_2_PERCENT = "upkeep2Percent";
	public const string ONE_MORE_CHANCE = "oneMoreChance";
	public const string CARDS_LIMIT = "cardsLimit";
	public const string DAILY_BONUS_RG = "dailyBonusRG";
	public const string DAILY_BONUS_MAP_KEY = "dailyBonusCompletedMap";
	public const string DECREASE_CHANCE = "decreaseChance";
	public const string VISUAL_DAMAGE_COEF = "visualDamageCoef";
	public const string SOCIAL_SHARING = "socialSharing";
	public const string SOUND_MUTE = "soundMute";
	public const string MUSIC_MUTE = "musicMute";
	public const string VOICE_MUTE = "voiceMute";
	public const string SOUND_VOLUME = "soundVolume";
	public const string MUSIC_VOLUME = "musicVolume";
	public const string VOICE_VOLUME = "voiceVolume";
	public const string XP_BONUS4SAVED_LIFE = "xpBonus4SavedLife";
	public const string XP_BONUS4SAVES_ALL_LIFES = "xpBonus4SavesAllLifes";
	public const string XP_BONUS4SAVED_MONEY = "xpBonus4SavedMoney";
	public const string SILVER_BONUS4SAVED_LIFE = "silverBonus4SavedLife";
	public const string SIVLER_BONUS4SAVES_ALL_LIFES = "silverBonus4SavesAllLifes";
	/// <summary>
	/// Keys are matched by their exact text, case included: these three score keys begin with a
	/// capital S, while most other keys begin in lower case.
	/// </summary>
	public const string SCORE_BONUS4SAVED_LIFE = "ScoreBonus4SavedLife";
	public const string SCORE_BONUS4SAVES_ALL_LIFES = "ScoreBonus4SavesAllLifes";
	public const string SCORE_BONUS4SAVED_MONEY = "ScoreBonus4SavedMoney";
	/// <summary>
	/// A1, D and Multiplier are used as written; their key text matches the constant name.
	/// </summary>
	public const string A1 = "A1";
	public const string D = "D";
	public const string MULTIPLIER = "Multiplier";
	public const string ZOOM_SPEED = "zoomSpeed";
	public const string PAN_SPEED = "panSpeed";
	public const string DEFAULT_ANGLE = "defaultAngle";
	public const string DRAG_SENSITIVE = "dragSensitive";
	public const string ZOOM_SENSITIVE = "zoomSensitive";
	public const string ROTATE_SENSITIVE = "rotateSensitive";
	public const string DAILY_SHOP_CARD_RG = "dailyShopCardRG";
	public const string ONE_MORE_BTN_PRICE = "oneMoreBtnPrice";
	/// <summary>
	/// The camera position and its look-at point are split into six separate keys, one number per
	/// axis.
	/// </summary>
	public const string DEFAULT_CAMERA_X = "defaultCameraX";
	public const string DEFAULT_CAMERA_Y = "defaultCameraY";
	public const string DEFAULT_CAMERA_Z = "defaultCameraZ";
	public const string DEFAULT_CAMERA_LOOK_X = "defaultCameraLookX";
	public const string DEFAULT_CAMERA_LOOK_Y = "defaultCameraLookY";
	public const string DEFAULT_CAMERA_LOOK_Z = "defaultCameraLookZ";
	/// <summary>
	/// Login rules come as a minimum and maximum length plus four separate sets of allowed
	/// characters, each under its own key.
	/// </summary>
	public const string LOGIN_MIN_LENGTH = "loginMinLength";
	public const string LOGIN_MAX_LENGTH = "loginMaxLength";
	public const string LOGIN_SPECIAL_VALID_CHARS = "loginSpecialValidChars";
	public const string LOGIN_LATIN_VALID_CHARS = "loginLatinValidChars";
	public const string LOGIN_CYRILLIC_VALID_CHARS = "loginCyrillicValidChars";
	public const string LOGIN_OTHER_VALID_CHARS = "loginOtherValidChars";
	public const string FLY_HPS_BONUS = "flyHPSBonus";
	public const string SWARM_HPS_BONUS = "swarmHPSBonus";
	public const string IMMUNE_HPS_BONUS = "immuneHPSBonus";
	public const string HEALER_COUNT_COEF = "healerCountCoef";
	public const string REFERENCE_TOWER_DPS = "referenceTowerDPS";
	public const string REFERENCE_TOWER_COST = "referenceTowerCost";
	public const string STEP_PENALTY = "stepPenalty";
	public const string STEP_WIN = "stepWin";
	public const string PREORDER_BONUS_LEVEL = "preorderBonusLevel";
	public const string PREORDER_BONUS_RG = "preorderBonusRG";
};
/// <summary>
/// Values 0 to 11 are identical to StateEnumFriends, so a cast between the two keeps its meaning in
/// that range. From 12 on they diverge: Info here is 12, as is Mine there.
/// </summary>
public enum StateEnum {
	Unknown = 0,
	Blank = 1,
	Normal = 2,
	Hover = 3,
	Pressed = 4,
	Selected = 5,
	Deselected = 6,
	Disabled = 7,
	Locked = 8,
	Blocked = 9,
	FreeBlank = 10,
	Cooldown = 11,
	Info = 12,
	Explore = 13,
};
/// <summary>
/// This repeats StateEnum's 0 to 11 and adds six members, 12 to 17. A StateEnum value above 11 cast
/// to this type lands on an unrelated member; for example, Explore (13) becomes First.
/// </summary>
public enum StateEnumFriends {
	Unknown = 0,
	Blank = 1,
	Normal = 2,
	Hover = 3,
	Pressed = 4,
	Selected = 5,
	Deselected = 6,
	Disabled = 7,
	Locked = 8,
	Blocked = 9,
	FreeBlank = 10,
	Cooldown = 11,
	Mine = 12,
	First = 13,
	Second = 14,
	Third = 15,
	Others = 16,
	Invite = 17,
};
/// <summary>
/// Handlers receive the view together with its new title; URLChangedDelegate further down has the
/// same shape, with a URL in place of the title.
/// </summary>
public delegate void TitleChangedDelegate (UWKView view, string title);
/// <summary>
/// None is 0, so default(TutorialTrigger) and any uninitialised field of this type mean no trigger.
/// </summary>
[System.Serializable]
public enum TutorialTrigger {
	None = 0,
	OpenLevel = 1,
	ChangePanel = 2,
	PressButton = 3,
	HintModal = 4,
	SelectLevel = 5,
	SelectTalent = 6,
	SelectCard = 7,
	ExitPanel = 8,
};
public delegate void URLChangedDelegate (UWKView view, string url);
/// <summary>
/// The four process delegates take no arguments, so a handler learns only that the event happened
/// and has to read any state it needs on its own.
/// </summary>
public delegate void UWKProcessRestartedDelegate ();
public delegate void UWKProcessStartedDelegate ();
public delegate void UWKProcessWillRestartDelegate ();
public delegate void UWKProcessZombifiedDelegate ();
/// <summary>
/// The numbers are explicit, so the order of the screens can change without changing stored values.
/// </summary>
public enum UnlockScreen {
	Talent = 0,
	Collection = 1,
	Shop = 2,
};
public delegate void ViewCreatedDelegate (UWKView view);
/// <summary>
/// The members are numbered implicitly 0, 1 and 2 in declaration order, so inserting one shifts the
/// value of every member after it.
/// </summary>
public enum typeElement{
	EZGUI,
	TEXT,
	SPRITE,
};


namespace AnimationOrTween
{
	/// <summary>
	/// The values are signed, so negating one swaps Forward and Reverse and leaves Toggle at 0; for
	/// example, -(int)Direction.Forward is -1, which is Reverse.
	/// </summary>
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// The signs mirror Direction: DisableAfterForward and Forward are both 1, and
	/// DisableAfterReverse and Reverse are both -1. An int comparison between a condition and a
	/// direction therefore matches exactly when both name the same way, and DoNotDisable (0) lines
	/// up only with Toggle.
	/// </summary>
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// DoNothing is 0, so a field left at its default enables nothing.
	/// </summary>
	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}

	/// <summary>
	/// The members are numbered implicitly from 0 to 13. The True and False variants follow their
	/// base event, so inserting a member anywhere shifts every later value.
	/// </summary>
	public enum Trigger
	{
		OnClick,
		OnHover,
		OnPress,
		OnHoverTrue,
		OnHoverFalse,
		OnPressTrue,
		OnPressFalse,
		OnActivate,
		OnActivateTrue,
		OnActivateFalse,
		OnDoubleClick,
		OnSelect,
		OnSelectTrue,
		OnSelectFalse,
	}
}
namespace UWK
{
	/// <summary>
	/// Both handlers follow the usual .NET event shape of a sender plus an arguments object.
	/// </summary>
	public delegate void BridgeEventHandler (object sender, BridgeEventArgs e);
	public delegate void CommandProcessEventHandler (object sender, CommandProcessEventArgs e);
	/// <summary>
	/// The Cdecl attribute makes each of these delegates marshal to native code as a cdecl function
	/// pointer. Managed code must keep the delegate instance referenced for as long as native code
	/// may call it, or the garbage collector can free it and a later call will fail.
	/// </summary>
	[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	public delegate void ERRORCB (ref Command cmd);
	/// <summary>
	/// LOGCB carries no calling-convention attribute, unlike its neighbours, so if it is passed to
	/// native code it marshals with the platform's default convention.
	/// </summary>
	public delegate void LOGCB (string message);
	/// <summary>
	/// PROCESSCB receives the command as a raw pointer that the handler must marshal itself,
	/// whereas ERRORCB and SUCCESSCB get a Command directly by reference.
	/// </summary>
	[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	public delegate void PROCESSCB (System.IntPtr pcmd);
	[System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	public delegate void SUCCESSCB (ref Command cmd);
	/// <summary>
	/// PLUGIN is 0, so an unset Source reads as PLUGIN.
	/// </summary>
	public enum Source
	{
		PLUGIN = 0,
		PROCESS = 1,
	}
	/// <summary>
	/// A C# struct without a StructLayout attribute is laid out sequentially, so these fields sit
	/// in declared order; native code reading the struct depends on that order and on the field
	/// sizes. Dirty is an int rather than a bool, which gives it a fixed four bytes. Pixels is a
	/// bare address, and the struct itself records nothing about who owns or frees that memory.
	/// </summary>
	public struct TextureInterop
	{
		public int Dirty;
		public System.IntPtr Pixels;
		/// <summary>
		/// X, Y, Width and Height describe one rectangle as an origin plus a size.
		/// </summary>
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}
}

namespace com.fenbenix.objectmodel
{
	/// <summary>
	/// Properties are stored and fetched by name. Each read passes a fallback value, either generic
	/// or boxed, in the same call. GetProperties yields name and value pairs, and ClearProperties
	/// removes them all.
	/// </summary>
	public interface IDynamicProperties
	{
		TResult Get<TResult>(string propertyName, TResult defaultResult);
		object Get(string propertyName, object defaultResult);
		void Set(string propertyName, object newValue);
		System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> GetProperties();
		void ClearProperties();
	}
	/// <summary>
	/// Listeners subscribe to the single PropertiesChanged event, whose handler type is declared at
	/// the end of this namespace.
	/// </summary>
	public interface INotifyPropertiesChanged
	{
		event PropertiesChangedEventHandler PropertiesChanged;
	}
	public interface IValueEnumerable
	{
		System.Collections.IEnumerable GetValueEnumerable();
	}
	/// <summary>
	/// The caller owns the StringBuilder and passes it in along with a level, so output is appended
	/// to the caller's buffer rather than returned as a new string.
	/// </summary>
	public interface IWriteString
	{
		void WriteString(System.Text.StringBuilder sb, int level);
	}
	/// <summary>
	/// The numbers are explicit and start at 0, so default(NodeActions) is Update.
	/// </summary>
	public enum NodeActions
	{
		Update = 0,
		Remove = 1,
		Set = 2,
	}
	public delegate void PropertiesChangedEventHandler(object sender, PropertiesChangedEventArgs e);
}

namespace com.fenbenix.td.achieve
{
	/// <summary>
	/// The explicit numbers skip 7 (SurvivalWaves is 6, SpendTalents is 8), so casting 7 to this
	/// type gives an unnamed value. The XML names equal the member names, so the text in data files
	/// must match them exactly.
	/// </summary>
	[System.Serializable]
	public enum AchieveCategories
	{
		[System.Xml.Serialization.XmlEnumAttribute("GainAchieve")] GainAchieve = 0,
		[System.Xml.Serialization.XmlEnumAttribute("BuyCards")] BuyCards = 1,
		[System.Xml.Serialization.XmlEnumAttribute("BuyTowers")] BuyTowers = 2,
		[System.Xml.Serialization.XmlEnumAttribute("BuyMagic")] BuyMagic = 3,
		[System.Xml.Serialization.XmlEnumAttribute("BuyEnchants")] BuyEnchants = 4,
		[System.Xml.Serialization.XmlEnumAttribute("WinLevel")] WinLevel = 5,
		[System.Xml.Serialization.XmlEnumAttribute("SurvivalWaves")] SurvivalWaves = 6,
		[System.Xml.Serialization.XmlEnumAttribute("SpendTalents")] SpendTalents = 8,
		[System.Xml.Serialization.XmlEnumAttribute("GainGold")] GainGold = 9,
		[System.Xml.Serialization.XmlEnumAttribute("GainSilver")] GainSilver = 10,
		[System.Xml.Serialization.XmlEnumAttribute("GainLevel")] GainLevel = 11,
		[System.Xml.Serialization.XmlEnumAttribute("UseMagic")] UseMagic = 12,
		[System.Xml.Serialization.XmlEnumAttribute("UseEnchant")] UseEnchant = 13,
		[System.Xml.Serialization.XmlEnumAttribute("BuildTower")] BuildTower = 14,
		[System.Xml.Serialization.XmlEnumAttribute("UpgradeTower")] UpgradeTower = 15,
		[System.Xml.Serialization.XmlEnumAttribute("DealMagicDamage")] DealMagicDamage = 16,
		[System.Xml.Serialization.XmlEnumAttribute("SellTower")] SellTower = 17,
		[System.Xml.Serialization.XmlEnumAttribute("ForceWave")] ForceWave = 18,
		[System.Xml.Serialization.XmlEnumAttribute("KillCreep")] KillCreep = 19,
		[System.Xml.Serialization.XmlEnumAttribute("KillTotem")] KillTotem = 20,
		[System.Xml.Serialization.XmlEnumAttribute("WinLevelWithoutUpgrades")] WinLevelWithoutUpgrades = 21,
		[System.Xml.Serialization.XmlEnumAttribute("WinLevelBuildTower")] WinLevelBuildTower = 22,
	}
	/// <summary>
	/// The numbers run from 0 to 15 without gaps, and each XML name matches its member.
	/// </summary>
	[System.Serializable]
	public enum AchievePrereqCategories
	{
		[System.Xml.Serialization.XmlEnumAttribute("Level")] Level = 0,
		[System.Xml.Serialization.XmlEnumAttribute("ID")] ID = 1,
		[System.Xml.Serialization.XmlEnumAttribute("SessionAutodeck")] SessionAutodeck = 2,
		[System.Xml.Serialization.XmlEnumAttribute("SessionMode")] SessionMode = 3,
		[System.Xml.Serialization.XmlEnumAttribute("SessionStars")] SessionStars = 4,
		[System.Xml.Serialization.XmlEnumAttribute("SessionHealthLeft")] SessionHealthLeft = 5,
		[System.Xml.Serialization.XmlEnumAttribute("SessionPrimeLeft")] SessionPrimeLeft = 6,
		[System.Xml.Serialization.XmlEnumAttribute("ActionPerSession")] ActionPerSession = 7,
		[System.Xml.Serialization.XmlEnumAttribute("ActionGlobal")] ActionGlobal = 8,
		[System.Xml.Serialization.XmlEnumAttribute("Tier")] Tier = 9,
		[System.Xml.Serialization.XmlEnumAttribute("TowersBuildCount")] TowersBuildCount = 10,
		[System.Xml.Serialization.XmlEnumAttribute("MagicUsedCount")] MagicUsedCount = 11,
		[System.Xml.Serialization.XmlEnumAttribute("EnchantsUsedCount")] EnchantsUsedCount = 12,
		[System.Xml.Serialization.XmlEnumAttribute("TowerUsedId")] TowerUsedId = 13,
		[System.Xml.Serialization.XmlEnumAttribute("MagicUsedId")] MagicUsedId = 14,
		[System.Xml.Serialization.XmlEnumAttribute("EnchantUsedId")] EnchantUsedId = 15,
	}
	/// <summary>
	/// These three comparison kinds are numbered 0 to 2, with XML names equal to the member names.
	/// </summary>
	[System.Serializable]
	public enum AchievePrereqTypes
	{
		[System.Xml.Serialization.XmlEnumAttribute("Equals")] Equals = 0,
		[System.Xml.Serialization.XmlEnumAttribute("Not")] Not = 1,
		[System.Xml.Serialization.XmlEnumAttribute("Between")] Between = 2,
	}
}
namespace com.fenbenix.td.affecting
{
	/// <summary>
	/// ApplyToEntityBy takes the target first and the entity that caused the effect second;
	/// CheckAffectReadyToDeactive reports back whether the effect may now end.
	/// </summary>
	public interface IAffect
	{
		void ApplyToEntityBy(IAffectable destinationEntity, com.fenbenix.td.entities.IGameEntity sourceEntity);
		bool CheckAffectReadyToDeactive();
	}
	/// <summary>
	/// An affectable combines the mediator and game-entity contracts with a list of affects and one
	/// hook for each of the four IAbility events: start, stop, ping up and ping down.
	/// </summary>
	public interface IAffectable : com.fenbenix.td.core.IMediatable, com.fenbenix.td.entities.IGameEntity
	{
		System.Collections.Generic.List<Affect> Affects { get; }
		void AddAffect(IAffect affectToAdd);
		void ClearUpAffects();
		Affect GetAffectWithAbilityType(com.fenbenix.td.core.AbilityTypes abilityType);
		void OnLoseFocusBy(GameEntity source);
		void OnAbilityStart(com.fenbenix.td.affecting.abilities.IAbility startAbility);
		void OnAbilityStop(com.fenbenix.td.affecting.abilities.IAbility stopAbility);
		void OnAbilityPingUp(com.fenbenix.td.affecting.abilities.IAbility pingedUpAbility);
		void OnAbilityPingDown(com.fenbenix.td.affecting.abilities.IAbility pingedDownAbility);
	}
}
namespace com.fenbenix.td.affecting.abilities
{
	/// <summary>
	/// The numbers are explicit, and Once is 0, so an unset lifecycle reads as Once.
	/// </summary>
	public enum AbilityLifecycle
	{
		Once = 0,
		Ticker = 1,
		Timer = 2,
		Passive = 3,
	}
	public interface IAbilitable
	{
		Ability currentAbilities  { get; set; }
	}
	/// <summary>
	/// An ability is both IComparable, so abilities can be sorted, and IReusable from the pool
	/// namespace. Its four events pair with the four ability hooks on IAffectable.
	/// </summary>
	public interface IAbility: System.IComparable, com.fenbenix.td.utils.pool.IReusable
	{
		event System.EventHandler onAbilityStart;
		event System.EventHandler onAbilityStop;
		event System.EventHandler onAbilityPingUp;
		event System.EventHandler onAbilityPingDown;
		AbilitySettingsSL settings { get; set; }
		bool IsWorking { get; }
		bool IsEnchanting { get; set; }
		bool IsPersistent { get; set; }
		bool WaitForPingUp { get; set; }
		bool WaitForPingDown { get; set; }
		bool CouldBeApplied { get; set; }
		bool Deactivated { get; set; }
		AbilityLifecycle Lifecycle { get; }
		com.fenbenix.td.core.AbilityTypes AbilityType { get; }
		/// <summary>
		/// blockAbilitiesOnApply and blockerType are of the flags enum AbilityTypes, so either can
		/// name several ability types in one value.
		/// </summary>
		com.fenbenix.td.core.AbilityTypes blockAbilitiesOnApply { get; }
		AbilityComponent parentComponent { get; set; }
		com.fenbenix.td.core.AbilityTypes blockerType { get; set; }
		bool blocked { get; set; }
		bool wasApplied { get; set; }
		bool wasUnapplied { get; set; }
		bool wasReplaced { get; }
		bool wasStarted { get; }
		bool notReplaceable { get; }
		bool reactOnLoseFocus { get; }
		/// <summary>
		/// nextApplyTime and applyTimer are read-only here, while nextUnapplyTime also has a
		/// setter.
		/// </summary>
		float nextApplyTime { get; }
		float nextUnapplyTime { get; set; }
		float applyTimer { get; }
		void WarmUp();
		void Start();
		void Stop();
		void Deactivate();
		void Reset();
		void Update();
		/// <summary>
		/// The modifier is passed by ref, so an implementation may reassign the caller's variable
		/// itself, not just change what it refers to.
		/// </summary>
		bool ApplyToModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier, com.fenbenix.td.affecting.modifiers.Modifier damageModifier);
		bool UnapplyFromModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier);
		void RemoveAbilityFromModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier);
		bool ReplaceAbility(IAbility replacedAbility);
		void LoseFocus();
		void PingUp(bool up);
		void PingDown(bool down);
		System.Collections.Generic.List<GameEntity> AbilityFXs { get; set; }
		GameEntity AbilityFX { get; set; }
		float GetAbilityFirstValue(com.fenbenix.td.affecting.modifiers.Modifier modifier);
		float GetAbilitySecondValue(com.fenbenix.td.affecting.modifiers.Modifier modifier);
		float GetAbilityDPS(com.fenbenix.td.affecting.modifiers.Modifier modifier);
		float GetAbilityMultiplierDPS(com.fenbenix.td.affecting.modifiers.Modifier modifier);
		bool IsVirable { get; }
	}
}
namespace com.fenbenix.td.affecting.modifiers
{
	/// <summary>
	/// ApplyModifier takes a withReplace flag, and both apply and unapply return a bool;
	/// UnapplyAllModifiers returns nothing.
	/// </summary>
	public interface IModifiable
	{
		Modifier currentModifier { get; set; }
		bool ApplyModifier(Modifier modifierToApply, bool withReplace);
		bool UnapplyModifier(Modifier modifierToApply);
		void UnapplyAllModifiers();
	}
}
namespace com.fenbenix.td.ai
{
	/// <summary>
	/// occupied and occupiedBy are separate settable members, and nothing in the interface keeps
	/// the two consistent with each other.
	/// </summary>
	public interface IWaypoint : com.fenbenix.td.core.IMediatable
	{
		com.fenbenix.td.core.TileTypes tileType { get; set; }
		int pathIndex { get; set; }
		bool occupied { get; set; }
		com.fenbenix.td.entities.IGameEntity occupiedBy { get; set; }
	}
}

namespace com.fenbenix.td.core
{
	/// <summary>
	/// None is 6, not 0, so default(AbilityTriggers) is Constant rather than None.
	/// </summary>
	[System.Serializable]
	public enum AbilityTriggers
	{
		[System.Xml.Serialization.XmlEnumAttribute("Constant")] Constant = 0,
		[System.Xml.Serialization.XmlEnumAttribute("Attack")] Attack = 1,
		[System.Xml.Serialization.XmlEnumAttribute("Death")] Death = 2,
		[System.Xml.Serialization.XmlEnumAttribute("Timer")] Timer = 3,
		[System.Xml.Serialization.XmlEnumAttribute("Hit")] Hit = 4,
		[System.Xml.Serialization.XmlEnumAttribute("Immediate")] Immediate = 5,
		[System.Xml.Serialization.XmlEnumAttribute("None")] None = 6,
	}
	/// <summary>
	/// Each member is a distinct power of two, from 2^0 to 2^32, so any set of types combines into
	/// one long with bitwise OR. For example, Slowdown | Stun is 32 + 64 = 96, and (96 &amp; Stun)
	/// != 0 tests for Stun.
	/// </summary>
	[System.Serializable]
	[System.FlagsAttribute]
	public enum AbilityTypes : long
	{
		/// <summary>
		/// Unknown is 1, not 0, so no member names an empty mask: ToString on 0 gives "0", and a
		/// mask of 0 contains no flags at all.
		/// </summary>
		[System.Xml.Serialization.XmlEnumAttribute("Unknown")] Unknown = 1L,
		[System.Xml.Serialization.XmlEnumAttribute("Dot")] Dot = 2L,
		[System.Xml.Serialization.XmlEnumAttribute("CriticalDamage")] CriticalDamage = 4L,
		[System.Xml.Serialization.XmlEnumAttribute("Splash")] Splash = 8L,
		[System.Xml.Serialization.XmlEnumAttribute("Debuff")] Debuff = 16L,
		[System.Xml.Serialization.XmlEnumAttribute("Slowdown")] Slowdown = 32L,
		[System.Xml.Serialization.XmlEnumAttribute("Stun")] Stun = 64L,
		[System.Xml.Serialization.XmlEnumAttribute("Knockback")] Knockback = 128L,
		[System.Xml.Serialization.XmlEnumAttribute("Despeller")] Despeller = 256L,
		[System.Xml.Serialization.XmlEnumAttribute("Beam")] Beam = 512L,
		[System.Xml.Serialization.XmlEnumAttribute("Chain")] Chain = 1024L,
		[System.Xml.Serialization.XmlEnumAttribute("RangeBuff")] RangeBuff = 2048L,
		[System.Xml.Serialization.XmlEnumAttribute("Buff")] Buff = 4096L,
		[System.Xml.Serialization.XmlEnumAttribute("Booster")] Booster = 8192L,
		[System.Xml.Serialization.XmlEnumAttribute("Antistealth")] Antistealth = 16384L,
		[System.Xml.Serialization.XmlEnumAttribute("Shield")] Shield = 32768L,
		[System.Xml.Serialization.XmlEnumAttribute("Ghost")] Ghost = 65536L,
		[System.Xml.Serialization.XmlEnumAttribute("Invisible")] Invisible = 131072L,
		[System.Xml.Serialization.XmlEnumAttribute("Mage")] Mage = 262144L,
		[System.Xml.Serialization.XmlEnumAttribute("Healer")] Healer = 524288L,
		[System.Xml.Serialization.XmlEnumAttribute("Transporter")] Transporter = 1048576L,
		[System.Xml.Serialization.XmlEnumAttribute("Accelerator")] Accelerator = 2097152L,
		[System.Xml.Serialization.XmlEnumAttribute("Spawner")] Spawner = 4194304L,
		[System.Xml.Serialization.XmlEnumAttribute("Regenerator")] Regenerator = 8388608L,
		[System.Xml.Serialization.XmlEnumAttribute("Antislower")] Antislower = 16777216L,
		[System.Xml.Serialization.XmlEnumAttribute("Antidot")] Antidot = 33554432L,
		[System.Xml.Serialization.XmlEnumAttribute("Teleporter")] Teleporter = 67108864L,
		[System.Xml.Serialization.XmlEnumAttribute("SlowOnDamage")] SlowOnDamage = 134217728L,
		[System.Xml.Serialization.XmlEnumAttribute("Mine")] Mine = 268435456L,
		[System.Xml.Serialization.XmlEnumAttribute("Bomb")] Bomb = 536870912L,
		[System.Xml.Serialization.XmlEnumAttribute("MagicSplash")] MagicSplash = 1073741824L,
		/// <summary>
		/// RangeAccelerator (2^31) already falls outside the int range, and Deminishing (2^32)
		/// needs a 33rd bit, so masks must stay long. Casting Deminishing to int yields 0.
		/// </summary>
		[System.Xml.Serialization.XmlEnumAttribute("RangeAccelerator")] RangeAccelerator = 2147483648L,
		[System.Xml.Serialization.XmlEnumAttribute("Deminishing")] Deminishing = 4294967296L,
	}
	/// <summary>
	/// MAX is 9, which equals the number of states before it, None through Action1, so it can size
	/// per-state arrays.
	/// </summary>
	public enum AnimationStates
	{
		None = 0,
		Run = 1,
		Walk = 2,
		Stun = 3,
		Fall = 4,
		Death = 5,
		Idle = 6,
		Attack1 = 7,
		Action1 = 8,
		MAX = 9,
	}
	/// <summary>
	/// The members are numbered implicitly 0 to 4 in declaration order.
	/// </summary>
	public enum BulletTypes
	{
		stun_bullet,
		aoe_bullet,
		fire_bullet,
		aoe_poison,
		aoe_debuff,
	}
	/// <summary>
	/// Each value equals the first Cards member of its block: Tower 0 is AOE_tower, Magic 27 is
	/// Three_hits_magic, and Other 138 is Cards.None. A card therefore belongs to the largest
	/// category whose value does not exceed its own. For example, Frost_magic (31) is at least
	/// Magic (27) and below Gold (39), so it is Magic.
	/// </summary>
	public enum CardCategories
	{
		None = -1,
		Tower = 0,
		Enchant = 22,
		Magic = 27,
		Gold = 39,
		Silver = 49,
		Exp = 59,
		Chest = 63,
		Booster = 68,
		Creeps = 87,
		Other = 138,
	}
	/// <summary>
	/// None is 0, so an unset rarity matches no real tier.
	/// </summary>
	public enum CardRarity
	{
		None = 0,
		Normal = 1,
		Rarity = 2,
		Unique = 3,
	}
	/// <summary>
	/// The numbers run from 0 to 137 in blocks that follow CardCategories; None (138) equals
	/// CardCategories.Other, and MAX (139) is one past it. Changing a number moves a card into
	/// another category and changes what stored numbers mean.
	/// </summary>
	public enum Cards
	{
		AOE_tower = 0,
		L_Poison_tower = 1,
		Poison_tower = 2,
		Stun_tower = 3,
		Shoot_tower = 4,
		Stone_tower = 5,
		Buff_tower = 6,
		Cone_tower = 7,
		L_Air_tower = 8,
		L_Frost_tower = 9,
		L_Shoot_tower = 10,
		Ray_tower = 11,
		Crit_tower = 12,
		Air_tower = 13,
		Chain_tower = 14,
		Curse_tower = 15,
		Flare_tower = 16,
		KNB_tower = 17,
		Fire_tower = 18,
		Frost_tower = 19,
		Assault_tower = 20,
		L18_tower = 21,
		/// <summary>
		/// The enchant block runs from 22 to 26, so Three_hits_magic (27) opens the magic block.
		/// </summary>
		Damage_enchant = 22,
		Flare_enchant = 23,
		Speed_enchant = 24,
		KNB_enchant = 25,
		Frost_enchant = 26,
		Three_hits_magic = 27,
		AOE_magic = 28,
		Curse_magic = 29,
		Flare_magic = 30,
		Frost_magic = 31,
		KNB_magic = 32,
		Stun_magic = 33,
		Fire_Rain_magic = 34,
		Poison_magic = 35,
		Small_AOE_magic = 36,
		Mine_magic = 37,
		Kill_All_magic = 38,
		Gold1 = 39,
		Gold2 = 40,
		Gold3 = 41,
		Gold4 = 42,
		Gold5 = 43,
		Gold6 = 44,
		Gold7 = 45,
		Gold8 = 46,
		Gold9 = 47,
		Gold10 = 48,
		Silver1 = 49,
		Silver2 = 50,
		Silver3 = 51,
		Silver4 = 52,
		Silver5 = 53,
		Silver6 = 54,
		Silver7 = 55,
		Silver8 = 56,
		Silver9 = 57,
		Silver10 = 58,
		Experience1 = 59,
		Experience2 = 60,
		Experience3 = 61,
		Experience4 = 62,
		Small_chest = 63,
		Medium_chest = 64,
		Large_chest = 65,
		XLarge_chest = 66,
		XXLarge_chest = 67,
		/// <summary>
		/// The booster block runs from 68 to 86, up to the first creep at 87.
		/// </summary>
		Booster_1 = 68,
		Booster_2 = 69,
		Booster_3 = 70,
		Booster_4 = 71,
		Booster_1_1 = 72,
		Booster_2_1 = 73,
		Booster_3_1 = 74,
		Booster_4_1 = 75,
		Booster_1_2 = 76,
		Booster_2_2 = 77,
		Booster_3_2 = 78,
		Booster_4_2 = 79,
		Booster_1_3 = 80,
		Booster_2_3 = 81,
		Booster_3_3 = 82,
		Booster_1_4 = 83,
		Booster_2_4 = 84,
		Booster_3_4 = 85,
		Booster_4_4 = 86,
		/// <summary>
		/// The creep block runs from 87 to 137. Totems and portals fall inside it, so by value they
		/// belong to the Creeps category.
		/// </summary>
		n_small_creep = 87,
		n_small_creep_mod1 = 88,
		n_small_creep_mod2 = 89,
		n_base_creep = 90,
		n_base_creep_mod1 = 91,
		n_base_creep_mod2 = 92,
		n_small2_creep = 93,
		n_small2_creep_mod1 = 94,
		n_small2_creep_mod2 = 95,
		n_fly_creep = 96,
		n_fly_creep_mod1 = 97,
		n_fly_creep_mod2 = 98,
		n_swarm_creep = 99,
		n_swarm_creep_mod1 = 100,
		n_swarm_creep_mod2 = 101,
		n_large_creep = 102,
		n_large_creep_mod1 = 103,
		n_large_creep_mod2 = 104,
		n_carrier_creep = 105,
		n_carrier_creep_mod1 = 106,
		n_carrier_creep_mod2 = 107,
		n_mage_creep = 108,
		n_mage_creep_mod1 = 109,
		n_mage_creep_mod2 = 110,
		n_stealth_creep = 111,
		n_stealth_creep_mod1 = 112,
		n_stealth_creep_mod2 = 113,
		n_immune_creep = 114,
		n_immune_creep_mod1 = 115,
		n_immune_creep_mod2 = 116,
		n_swarm_fly_creep = 117,
		n_swarm_fly_creep_mod1 = 118,
		n_swarm_fly_creep_mod2 = 119,
		n_teleporter_creep = 120,
		n_teleporter_creep_mod1 = 121,
		n_teleporter_creep_mod2 = 122,
		n_totem = 123,
		n_heal_totem = 124,
		n_accelerate_totem = 125,
		n_buff_totem = 126,
		n_small_portal = 127,
		n_empty_portal = 128,
		n_large_portal = 129,
		n_miniboss_creep = 130,
		n_boss2_creep = 131,
		n_boss_creep = 132,
		n_miniboss2_creep = 133,
		n_boss3_creep = 134,
		n_boss_portal = 135,
		n_fly_boss_creep = 136,
		n_mainboss_creep = 137,
		None = 138,
		MAX = 139,
	}
	/// <summary>
	/// None is 0, so default(Currency) names no currency.
	/// </summary>
	public enum Currency
	{
		None = 0,
		TimeCooldown = 1,
		Prime = 2,
		Silver = 3,
		Gold = 4,
		PWGold = 5,
		Real = 6,
	}
}
