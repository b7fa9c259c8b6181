/*
 * Turns game requests into server transactions and applies their results to the player's profile,
 * as a Unity singleton mediator. Each public request method builds a ServerAction, ParamAction or
 * specialized action and passes it to CreateTransaction. CreateTransaction stamps the current
 * static SessionKey, raises TransactionCreated and sends the action through TransactionManager.
 * When a transaction finishes, OnTransactionDone stores the session key from login results, or
 * applies the returned model diff to Profile and raises the completion events. Login credentials
 * are kept in static properties so Relogin and OfflineLogin can rebuild a login without the caller
 * supplying them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.objectmodel;
using com.fenbenix.td.achieve;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.logic;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.talents;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;

public class ProfileManager : BaseMediator
{
    /// <summary>
    /// Protocol string sent with every login action built here: by DoLogin, Relogin and
    /// OfflineLogin.
    /// </summary>
    public const string PROTOCOL = "006";

    public Profile Profile { get; private set; }

    /// <summary>
    /// Stays empty until a Login or OfflineLogin result arrives in OnTransactionDone. Its value is
    /// copied into each action when the transaction is created, so transactions created before
    /// login completes carry an empty key.
    /// </summary>
    public static string SessionKey { get; private set; }

    public static LoginTypes LoginType { get; private set; }

    public static string SNID { get; private set; }

    public static string Token { get; set; }
	
	public static ProfileManager Instance { get; private set; }
	
	public override void Awake()
	{
		// Instance is set here and cleared in OnDestroy; EncyclopediaOpenCard goes through it
		// rather than through this.
		Instance = this;
		base.Awake();
	}

    static ProfileManager()
	{
		SessionKey = string.Empty;
	}

	public void SetupEmptyProfile()
	{
		Profile = this.CreateEmptyProfile();
	}
	
	/// <summary>
	/// Builds a profile only from static resource data, with no server call. Normal-mode levels are
	/// keyed by concatenating the level key and the mode's enum name, so a level keyed "L1" gets
	/// the key "L1Normal". Talents, achieves and general-shop cards each get one default entry per
	/// resource record.
	/// </summary>
	public Profile CreateEmptyProfile()
	{
		Profile profile = new Profile();
		
		foreach (LevelSL level in ResourceManager.Instance.Levels.levels)
		{
			if (level.mode == GameModes.Normal)
			{
                profile.StoryLevels.Add(level.key + level.mode,
                    new LevelStatistic { LevelKey = level.key, Mode = level.mode });
			}    
		}

		foreach(TalentSL currTalentSL in ResourceManager.Instance.Talents.talents)
		{
			profile.Talents.Add(currTalentSL.uniqueName, new Talent { Key = currTalentSL.uniqueName });
		}
		
		foreach(AchieveSL currAchieveSL in ResourceManager.Instance.Achieves.achieves)
		{
			profile.Achieves.Add(currAchieveSL.key, new Achieve { Key = currAchieveSL.key });
		}
		
		foreach (ShopCardSL shopCardSL in ResourceManager.Instance.ShopCards.generalShop)
		{
			Card shopCard = Card.Create(shopCardSL.key);
			// The shop card's Id is the string form of its key, and GeneralShop is keyed by that
			// Id.
			shopCard.Id = shopCardSL.key.ToString();
			shopCard.EvolLevel = shopCardSL.evolLevel;
			shopCard.FuseLevel = shopCardSL.power;
						
			profile.GeneralShop.Add(shopCard.Id, shopCard);
		}
		
		return profile;
	}

    #region Events

    public event TransactionDelegate TransactionError;

    public event TransactionDelegate TransactionCreated;

    public event TransactionDelegate TransactionDone;

    public event EventHandler FriendsUpdated;

    #endregion

    #region Public methods

	#region Server

    /// <summary>
    /// Passing true raises MaxFailedAttempts to int.MaxValue, so the server check keeps retrying in
    /// practice; with false the transaction keeps its default attempt limit.
    /// </summary>
    public ITransaction CheckServer(bool infinitely)
    {
        var transaction = CreateTransaction(new ServerAction(ServerActionTypes.ServerCheck));
        if (infinitely)
        {
            transaction.MaxFailedAttempts = int.MaxValue;
        }
        return transaction;
    }
	
    /// <summary>
    /// The credentials are stored statically for later Relogin and OfflineLogin calls. SessionKey
    /// is cleared before the transaction is created, because CreateTransaction copies the static
    /// key into the action and the login request must go out without an old session.
    /// </summary>
    public ITransaction DoLogin(LoginTypes loginType, string snid, string token)
    {
		LoginType = loginType;
		SNID = snid;
		Token = token;
		SessionKey = string.Empty;
		
        return this.CreateTransaction(new LoginAction(loginType, snid, token, PROTOCOL, string.Empty));
    }

    /// <summary>
    /// Reuses whatever DoLogin last stored. If DoLogin was never called, these are the properties'
    /// default values.
    /// </summary>
    public ITransaction Relogin()
    {
		SessionKey = string.Empty;
		
        return this.CreateTransaction(new LoginAction(LoginType, SNID, Token, PROTOCOL, string.Empty));
    }
	
	public ITransaction LoadLocalization(string language)
	{
        return CreateTransaction(new ParamAction(ServerActionTypes.GetLocalization, language));
	}
    
    public ITransaction LoadResource(ResourceSetting resource)
    {
        // The resource's object type is passed as the result type, so the transaction is built
        // with the two-argument constructor in CreateTransaction.
        return this.CreateTransaction(new ParamAction(ServerActionTypes.GetStaticResource, resource.resourceName), resource.GetResourceObjectType());
    }

    #endregion
    
    #region Profile

    public ITransaction LoadProfile()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.GetProfile));
    }

    public ITransaction ResetProfile()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.ResetProfile));
    }
    
    public ITransaction DoPing()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.Ping));
    }

    public ITransaction DoBan(string reason)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.AutoBan, reason));
    }

    #endregion

    #region Friends

    public ITransaction GetFriends()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.GetFriends));
    }

    #endregion

    #region Panels

    public ITransaction CheckPlayerName(string name)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.CheckName, name));
    }

    public ITransaction SetPlayerName(string name)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.SetName, name));
    }

    public ITransaction PanelEnter(string panelName)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.PanelEnter, panelName));
    }

    public ITransaction CardShown(Card target)
    {
        // A null card is reported with an empty string id instead of throwing.
        return CreateTransaction(new ParamAction(ServerActionTypes.CardShown, target != null ? target.Id : string.Empty));
    }

    #endregion

    #region Session

    /// <summary>
    /// Overwrites the Type of the caller's action object: random game modes are reported as
    /// SessionGrindOver and every other mode as SessionOver.
    /// </summary>
    public ITransaction SessionOver(SessionAction action)
    {
        if (GameModesExpansions.IsRandom(action.Mode))
        {
            action.Type = ServerActionTypes.SessionGrindOver;
        }
        else
        {
            action.Type = ServerActionTypes.SessionOver;
        }

        return CreateTransaction(action);
    }

    #endregion

    #region Card shop

    public ITransaction SellCard(Card target)
    {
        // A card whose Id is present in the profile's BufferCollection is sold with
        // SellBufferCard; any other card uses SellCard.
        ServerActionTypes type = Profile.BufferCollection.ContainsKey(target.Id) ? ServerActionTypes.SellBufferCard : ServerActionTypes.SellCard;
        return CreateTransaction(new ParamAction(type, target.Id));
    }

    public ITransaction BuyCard(Card target)
    {
        // Cards found in PersonalShop by Id are bought with BuyPersonalCard; all others use
        // BuyCard.
        ServerActionTypes type = Profile.PersonalShop.ContainsKey(target.Id) ? ServerActionTypes.BuyPersonalCard : ServerActionTypes.BuyCard;
        return CreateTransaction(new ParamAction(type, target.Id));
    }

    public ITransaction TakeCard(Card target)
    {
        // Marking the card open may send its own FixTutorialStep transaction, and it is created
        // before the TakeCard transaction.
        EncyclopediaOpenCard(target);
        return CreateTransaction(new ParamAction(ServerActionTypes.TakeCard, target.Id));
    }
    #endregion

    #region Personal collection 

    public ITransaction FuseCard(Card target, IList<Card> source)
    {
        return CreateTransaction(new FuseAction(target.Id, source.Select(c => c.Id).ToArray()));
    }

    public ITransaction EvolutionCard(Card first, Card second)
    {
        return CreateTransaction(new EvolutionAction(first.Id, second.Id));
    }

    #endregion

    #region Decks

    public ITransaction ChangedDeck(CardCategories category, params DeckSlot[] slots)
    {
        return CreateTransaction(new DeckAction(
            slots.Select(s => new SlotChange { Category = category, SlotIndex = s.Index, CardId = s.CardId }).ToArray())
        );
    }

    #endregion

    #region Loot

    /// <summary>
    /// The preorder flag takes precedence over daily; daily only matters when preorder is false.
    /// </summary>
    public ITransaction LootTakeAll(bool daily, bool preorder)
    {
        if (preorder)
        {
            return CreateTransaction(new ServerAction(ServerActionTypes.PreorderTakeAll));
        }
        return CreateTransaction(new ServerAction(daily ? ServerActionTypes.DailyTakeAll : ServerActionTypes.LootTakeAll));
    }

    /// <summary>
    /// Booster loot uses the Take action types and every other loot type uses the Open types.
    /// Within each group, preorder wins over daily. For example, a non-booster card with daily true
    /// and preorder false sends DailyOpenCard.
    /// </summary>
    public ITransaction LootTakeCard(string cardId, LootTypes lootType, bool daily, bool preorder)
    {
        ServerActionTypes type;
        if (lootType == LootTypes.Booster)
        {
            if (preorder)
            {
                type = ServerActionTypes.PreorderTakeCard;
            }
            else
            {
                type = daily ? ServerActionTypes.DailyTakeCard : ServerActionTypes.LootTakeCard;
            }
        }
        else
        {
            if (preorder)
            {
                type = ServerActionTypes.PreorderOpenCard;
            }
            else
            {
                type = daily ? ServerActionTypes.DailyOpenCard : ServerActionTypes.LootOpenCard;
            }
        }

        return CreateTransaction(new ParamAction(type, cardId));
    }

    public ITransaction LootComplete(bool daily, bool preorder)
    {
        if (preorder)
        {
            return CreateTransaction(new ServerAction(ServerActionTypes.PreorderComplete));
        }
        return CreateTransaction(new ServerAction(daily ? ServerActionTypes.DailyComplete : ServerActionTypes.LootComplete));
    }
    #endregion

    #region Tutorial

    public ITransaction FixTutorialStep(string stepId)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.FixTutorialStep, stepId));
    }
    /// <summary>
    /// Uses the FixTutorialStep action type, with the card key's enum name as the step id.
    /// </summary>
    public ITransaction FixCardIsOpen(Cards key)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.FixTutorialStep, key.ToString()));
    }

    /// <summary>
    /// Only Creeps, Magic and Enchant cards are recorded. The server is told only when
    /// Profile.SetCardIsOpen returns true, and the returned transaction is not kept.
    /// </summary>
    public void EncyclopediaOpenCard(Card card)
    {
        if (card.Params.Category == CardCategories.Creeps || card.Params.Category == CardCategories.Magic ||
            card.Params.Category == CardCategories.Enchant)
        {
            if (Instance.Profile.SetCardIsOpen(card.Key))
            {
                Instance.FixCardIsOpen(card.Key);
            }
        }
    }

    #endregion

    #region Talents

    public ITransaction BuyTalent(Talent talent)
    {
        return CreateTransaction(new ParamAction(ServerActionTypes.BuyTalent, talent.Key));
    }

    public ITransaction GetLeaderboard()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.GetLeaderboard));
    }

    #endregion

    public ITransaction ForecastAchieves(SessionAction action)
    {
        // Like SessionOver, this overwrites the Type on the caller's action object before sending
        // it.
        action.Type = ServerActionTypes.ForecastAchieve;

        return CreateTransaction(action);
    }

    #endregion

    #region Offline

    /// <summary>
    /// Requires Profile to be set, because the login carries Profile.SyncHash. The stored
    /// credentials are used, and the type is switched to OfflineLogin after construction.
    /// </summary>
    public ITransaction OfflineLogin()
    {
        SessionKey = string.Empty;
        LoginAction action = new LoginAction(LoginType, SNID, Token, PROTOCOL, Profile.SyncHash);
        action.Type = ServerActionTypes.OfflineLogin;
        return CreateTransaction(action);
    }

    public ITransaction OfflineGetProfile()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.OfflineGetProfile));
    }

    public ITransaction OfflinePing()
    {
        return CreateTransaction(new ServerAction(ServerActionTypes.OfflinePing));
    }

    public ITransaction SyncProfile()
    {
        // Sends the whole current profile, serialized to JSON, as the action's parameter.
        return CreateTransaction(new ParamAction(ServerActionTypes.Sync, ProfileJsonSerializer.Serialize(Profile)));
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The order matters here. The session key is stamped first. TransactionCreated then fires
    /// before sending, so subscribers see the transaction before it can finish. OnTransactionDone
    /// is subscribed before Send. A transaction already marked done at construction is not sent. A
    /// null connectionId uses TransactionManager's default Send overload.
    /// </summary>
    private Transaction CreateTransaction(ServerAction action, Type resultType = null, string connectionId = null)
    {
        Transaction newTransaction;
        if (resultType == null)
        {
            newTransaction = new Transaction(action);
        }
        else
        {
            newTransaction = new Transaction(action, resultType);
        }

        if (newTransaction.Action != null)
		{
			newTransaction.Action.SessionKey = ProfileManager.SessionKey;
		}
		if (TransactionCreated != null)
		{
			TransactionCreated(newTransaction);
		}
		newTransaction.Done += this.OnTransactionDone;
		if (!newTransaction.IsDone)
		{
			if (connectionId == null)
			{
				TransactionManager.Instance.Send(newTransaction);
			}
			else
			{
				TransactionManager.Instance.Send(connectionId, newTransaction);
			}
		}
		return newTransaction;
	}

    private void OnTransactionDone(ITransaction transaction)
    {
        // Unsubscribing first means the handler runs once per transaction.
        transaction.Done -= this.OnTransactionDone;
        if (transaction.Error == null)
        {
            // Processing results
            var result = transaction.GetResult() as ServerActionResult;
            if (result != null)
            {
                // Special actions
                if (result.Type == ServerActionTypes.Login)
                {
                    SessionKey = (result as ReturnActionResult).Return;
                    return;
                }
                
                if (result.Type == ServerActionTypes.OfflineLogin)
                {
                    SessionKey = (result as OfflineLoginActionResult).Return.Session;
                    return;
                }

                // A ResetProfile result clears the stored camera prefs, and the condition below
                // keeps its model diff from being applied.
                if (result.Type == ServerActionTypes.ResetProfile)
                {
                    ResetPrefs();
                }

                if (result.ModelDiff != null && result.Type != ServerActionTypes.ResetProfile)
                {
                    // Card.ParamsVersion is incremented before the diff is applied for full
                    // profile loads and for any diff that has a Talents node.
                    if (result.Type == ServerActionTypes.GetProfile ||
                        result.Type == ServerActionTypes.OfflineGetProfile ||
                        result.ModelDiff.ContainesNode("Talents"))
                    {
                        Card.ParamsVersion++;
                    }
					
                    try
                    {
                        // Notifications stay locked while the diff is applied and are unlocked in
                        // finally even if the update throws. A thrown exception is only logged, so
                        // the later steps and TransactionDone still run. Full profile loads pass
                        // true to UnlockNotification.
                        Profile.LockNotification();
                        Updater.Update(result.ModelDiff, Profile);
                        
                        // In offline mode, a diff with a Grinds node also refreshes grind level
                        // data, and after the update the whole result is saved to ProfileStorage.
                        if (TransactionManager.Instance.IsOffline)
                        {
                            if (result.ModelDiff.ContainesNode("Grinds"))
                            {
                                GrindsHelper.UpdateGrindsLevelSL(Profile);
                            }
                        }
                        
                        if (Debug.isDebugBuild)
                        {
                            Logger.LogInfo(Profile.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex.ToString());
                    }
                    finally
                    {
                        Profile.UnlockNotification(
                            result.Type == ServerActionTypes.GetProfile ||
                            result.Type == ServerActionTypes.OfflineGetProfile);
                    }
                    
                    if (TransactionManager.Instance.IsOffline)
                    {
                        ProfileStorage.Instance.SaveCurrentProfile(result);
                    }
                    
                    if (result.Type == ServerActionTypes.GetProfile || result.Type == ServerActionTypes.OfflineGetProfile)
                    {
                        // Talents are bound to the profile only after a full profile load.
                        BaseTalent.Instance.BindToProfileTalents(Profile);
                    }

                    if (result.ModelDiff.ContainesNode("Friends"))
                    {
                        if (FriendsUpdated != null)
                        {
                            FriendsUpdated(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }
        else
        {
            // Failed transactions are logged and reported through TransactionError.
            // TransactionDone below then fires for both failed and successful, non-login
            // transactions.
            Logger.LogWarning(transaction.Error.ToString());

            if (TransactionError != null)
            {
                TransactionError(transaction);
            }
        }
        if (TransactionDone != null)
        {
            TransactionDone(transaction);
        }
    }

    /// <summary>
    /// Deletes six PlayerPrefs entries per level. For example, level key "L1" loses
    /// "L1_defaultCameraX" through "L1_defaultCameraLookZ".
    /// </summary>
    private void ResetPrefs()
    {
        foreach (LevelSL level in ResourceManager.Instance.Levels.levels)
        {
            PlayerPrefs.DeleteKey(level.key + "_defaultCameraX");
            PlayerPrefs.DeleteKey(level.key + "_defaultCameraY");
            PlayerPrefs.DeleteKey(level.key + "_defaultCameraZ");
            
            PlayerPrefs.DeleteKey(level.key + "_defaultCameraLookX");
            PlayerPrefs.DeleteKey(level.key + "_defaultCameraLookY");
            PlayerPrefs.DeleteKey(level.key + "_defaultCameraLookZ");        
        }
    }
    
    #endregion
	
	private void OnDestroy()
	{
		Instance = null;
	}
}
