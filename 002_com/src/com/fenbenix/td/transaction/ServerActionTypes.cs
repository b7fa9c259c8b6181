/*
 * Enumerates the server transactions the client can issue and tags each member with a
 * TransactionInfoAttribute. The attribute pairs the member with an action type, a result type, an
 * optional processor type, and the AvailableAttempts and IsCritical flags. The enum values
 * themselves hold only numbers, so any code that needs these settings has to read the attribute
 * from the member.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using JsonFx.Json;
using UnityEngine;

namespace com.fenbenix.td.transaction
{
	/// <summary>
	/// Only None and Login have explicit values, and every later member takes the previous value
	/// plus one. Inserting or reordering members therefore changes the number of every member after
	/// that point, while appending at the end keeps existing numbers unchanged.
	/// </summary>
	public enum ServerActionTypes
	{
		/// <summary>
		/// Zero is the default value of an unassigned ServerActionTypes field, and this member has
		/// no attribute, so it describes no transaction.
		/// </summary>
		None = 0,

		[TransactionInfoAttribute(typeof(LoginAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.LoginActionProcessor), AvailableAttempts=true, IsCritical=true)]
		Login = 1,
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.ResetProfileActionProcess), AvailableAttempts=true, IsCritical=true)]
		ResetProfile,

		/// <summary>
		/// CheckName and the following SetName both take a ParamAction and return
		/// ReturnActionResult but differ in processor and in IsCritical, which shows that the two
		/// flags are set independently of each other.
		/// </summary>
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.CheckNameActionProcessor), AvailableAttempts=true, IsCritical=false)]
		CheckName,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.SetNameActionProcessor), AvailableAttempts=true, IsCritical=true)]
		SetName,

		/// <summary>
		/// Ping is the only member that sets MaxFailedAttempts, and it uses Int32.MaxValue, the
		/// largest value an int can hold, rather than a small limit.
		/// </summary>
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.PingActionProcessor), AvailableAttempts=true, IsCritical=false,
			MaxFailedAttempts = Int32.MaxValue)]
		Ping,

		/// <summary>
		/// The result type here is LocalizationSL rather than one of the ActionResult classes, and
		/// GetStaticResource below uses plain string as its result type.
		/// </summary>
		[TransactionInfoAttribute(typeof(ParamAction), typeof(com.fenbenix.td.resource.LocalizationSL),
			typeof(com.fenbenix.td.logic.GetLocalizationActionProcessor), AvailableAttempts=true, IsCritical=true)]
		GetLocalization,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(string),
			typeof(com.fenbenix.td.logic.GetStaticResourceActionProcessor), AvailableAttempts=true, IsCritical=true)]
		GetStaticResource,

		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.GetProfileActionProcessor), AvailableAttempts=true, IsCritical=true)]
		GetProfile,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.PanelEnterActionProcessor), AvailableAttempts=true, IsCritical=false)]
		PanelEnter,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.FixTutorialStepActionProcessor), AvailableAttempts=true, IsCritical=false)]
		FixTutorialStep,
		
		/// <summary>
		/// These three friend actions use the single-type form of the attribute, naming only
		/// ReturnActionResult with no action or processor type.
		/// </summary>
		[TransactionInfoAttribute(typeof(ReturnActionResult), AvailableAttempts=true, IsCritical=true)]
		GetExternalFriends,
		
		[TransactionInfoAttribute(typeof(ReturnActionResult), AvailableAttempts=true, IsCritical=true)]
		GetFriends,
		
		[TransactionInfoAttribute(typeof(ReturnActionResult), AvailableAttempts=true, IsCritical=true)]
		InviteExternalFriends,
		
		#region CardActions

		/// <summary>
		/// Every card action in this region sets AvailableAttempts=false and IsCritical=true.
		/// </summary>
		[TransactionInfoAttribute(typeof(FuseAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.FuseCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		FuseCard,

		[TransactionInfoAttribute(typeof(EvolutionAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.EvolCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		EvolCard,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.SellCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		SellCard,
		
		/// <summary>
		/// SellBufferCard names the same processor type as SellCard, so the enum member itself is
		/// the only thing that tells the two apart in the attribute.
		/// </summary>
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.SellCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		SellBufferCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.TakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		TakeCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.BuyCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		BuyCard,
		
		/// <summary>
		/// BuyPersonalCard shares BuyCardActionProcessor with BuyCard and differs from it only by
		/// member.
		/// </summary>
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.BuyCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		BuyPersonalCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.BuyTalentActionProcessor), AvailableAttempts=false, IsCritical=true)]
		BuyTalent,

		#endregion
		
		/// <summary>
		/// ChangeDeck is the only member that takes a DeckAction, and it combines
		/// AvailableAttempts=true with IsCritical=false.
		/// </summary>
		[TransactionInfoAttribute(typeof(DeckAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.ChangeDeckActionProcessor), AvailableAttempts = true, IsCritical = false)]
		ChangeDeck,
		
		#region SessionActions

		/// <summary>
		/// Both session-end actions take a SessionAction and return SessionActionResult, and each
		/// has its own processor.
		/// </summary>
		[TransactionInfoAttribute(typeof(SessionAction), typeof(SessionActionResult),
			typeof(com.fenbenix.td.logic.SessionOverActionProcessor), AvailableAttempts=false, IsCritical=true)]
		SessionOver,
		
		[TransactionInfoAttribute(typeof(SessionAction), typeof(SessionActionResult),
			typeof(com.fenbenix.td.logic.SessionGrindOverActionProcessor), AvailableAttempts=false, IsCritical=true)]
		SessionGrindOver,

		#endregion

		#region LootActions

		/// <summary>
		/// The loot region holds three families, Loot, Daily and Preorder, with four steps each.
		/// OpenCard and TakeCard take a ParamAction and use LootTakeCardActionProcessor. Complete
		/// and TakeAll take a ServerAction and use LootCompleteActionProcessor and
		/// LootTakeAllActionProcessor. All twelve members set AvailableAttempts=false.
		/// </summary>
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		LootOpenCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		DailyOpenCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		PreorderOpenCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		LootTakeCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		DailyTakeCard,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeCardActionProcessor), AvailableAttempts=false, IsCritical=true)]
		PreorderTakeCard,
		
		/// <summary>
		/// The three Complete members are the only loot actions with IsCritical=false, and the
		/// other nine are critical.
		/// </summary>
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootCompleteActionProcessor), AvailableAttempts=false, IsCritical=false)]
		LootComplete,
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootCompleteActionProcessor), AvailableAttempts=false, IsCritical=false)]
		DailyComplete,
		
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootCompleteActionProcessor), AvailableAttempts=false, IsCritical=false)]
		PreorderComplete,
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeAllActionProcessor), AvailableAttempts=false, IsCritical=true)]
		LootTakeAll,
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeAllActionProcessor), AvailableAttempts = false, IsCritical = true)]
		DailyTakeAll,
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.LootTakeAllActionProcessor), AvailableAttempts=false, IsCritical=true)]
		PreorderTakeAll,

		#endregion

		/// <summary>
		/// GetLeaderboard is the only member that returns LeaderboardActionResult.
		/// </summary>
		[TransactionInfoAttribute(typeof(ServerAction), typeof(LeaderboardActionResult), 
			typeof(com.fenbenix.td.logic.GetLeaderboardActionProcessor), AvailableAttempts=true, IsCritical=false)]
		GetLeaderboard,

		/// <summary>
		/// ForecastAchieve takes a SessionAction like the session-end actions, but it is marked
		/// AvailableAttempts=true and IsCritical=false.
		/// </summary>
		[TransactionInfoAttribute(typeof(SessionAction), typeof(ForecastAchieveActionResult), 
			typeof(com.fenbenix.td.logic.ForecastAchieveActionProcessor), AvailableAttempts=true, IsCritical=false)]
		ForecastAchieve,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.AutoBanActionProcessor), AvailableAttempts=true, IsCritical=false)]
		AutoBan,

		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult),
			typeof(com.fenbenix.td.logic.ServerCheckActionProcessor), AvailableAttempts=true, IsCritical=false)]
		ServerCheck,

		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			typeof(com.fenbenix.td.logic.CardShownActionProcessor), AvailableAttempts = true, IsCritical = false)]
		CardShown,


		/// <summary>
		/// This member and the three after it pass null as the processor type and set both flags to
		/// false.
		/// </summary>
		[TransactionInfoAttribute(typeof(LoginAction), typeof(OfflineLoginActionResult), 
			null, AvailableAttempts=false, IsCritical=false)]
		OfflineLogin,
		
		/// <summary>
		/// OfflineGetProfile takes a ParamAction, whereas GetProfile takes a ServerAction.
		/// </summary>
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			null, AvailableAttempts=false, IsCritical=false)]
		OfflineGetProfile,
		
		[TransactionInfoAttribute(typeof(ServerAction), typeof(ReturnActionResult), 
			null, AvailableAttempts=false, IsCritical=false)]
		OfflinePing,
		
		[TransactionInfoAttribute(typeof(ParamAction), typeof(ReturnActionResult), 
			null, AvailableAttempts=false, IsCritical=false)]
		Sync,


	}
}
