/*
 * Turns game, level and economy events into statistics log entries, each stamped with the player's
 * current progress and given analytics parameter rows that match its entry type. InitLevelManager
 * subscribes to level load and unload. On each load it subscribes to GameManager state changes.
 * Start builds a SessionLogEntry with usage counters for the profile's decks, play-state events
 * increment those counters, Pause and Resume add up playing time, and Win, Lose, Reset or Exit
 * close the session. The Record methods and the card handlers build other entries directly.
 * RecordLogEntry fills in the platform and analytics rows on the entry object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.statistics;
using com.fenbenix.td.model;
using com.fenbenix.td.core;

public class StatisticsManager
{
	#region Construct

	/// <summary>
	/// Private, so the only instance is the one created through Instance.
	/// </summary>
	private StatisticsManager () { }

	/// <summary>
	/// Read from the profile on every call, so each entry holds the progress at the moment it is
	/// built.
	/// </summary>
	public string GetPlayerProgress()
	{
		return ProfileManager.Instance.Profile.ProgressLevel;
	}

	/// <summary>
	/// Created on first access and reused after that.
	/// </summary>
	public static StatisticsManager Instance 
	{
		get
		{
			if( _instance == null ) {
				_instance = new StatisticsManager();
			}
			return _instance;
		}
	}
	#endregion

	/// <summary>
	/// Subscribes to the LevelManager.Instance events. Each call adds another pair of handlers.
	/// </summary>
	public void InitLevelManager(LevelManager levelManager)
	{
		LevelManager.Instance.LevelLoaded += new EventHandler( HandleLevelManager_LevelLoaded );
		LevelManager.Instance.LevelUnloading += new EventHandler( HandleLevelManager_LevelUnloading );
	}

	private void Handle_profileControllerEventSellCard( Card obj )
	{
		RecordLogEntry( new CardTradeLogEntry( obj, false, GetPlayerProgress() ) );
	}

	private void Handle_profileControllerEventBuyCard( Card obj )
	{
		RecordLogEntry( new CardTradeLogEntry( obj, true, GetPlayerProgress() ) );
	}

	private void Handle_profileControllerEventEvolCard( Card arg1, Card arg2 )
	{
		RecordLogEntry( new CardEvolLogEntry
			{
				playerProgress = GetPlayerProgress(),
				card1= arg1,
				card2 = arg2, 
			} );
	}

	/// <summary>
	/// The source array is passed through CloneUtils.CloneArray rather than stored as given.
	/// </summary>
	private void Handle_profileControllerEventFuseCard( Card arg1, Card[] arg2 )
	{
		RecordLogEntry( new CardFuseLogEntry
			{
				playerProgress = GetPlayerProgress(),
				targetCard = arg1,
				sourceCards = CloneUtils.CloneArray<Card>( arg2 ),
			} );
	}

	/// <summary>
	/// A zero amount records nothing. For Gold and Silver the entry type is the currency's first
	/// type plus the reason's integer value. This depends on LogEntryReasons lining up with the
	/// order of the types that start at GoldCardBuy and SilverCardBuy; for example, a reason with
	/// value 2 gives the type two steps after GoldCardBuy. PWGold ignores the reason, and any other
	/// currency stays GoldCheat. The amount is stored as float text, and MakeKontagentLog later
	/// reads it with int.Parse, so it must be a whole number.
	/// </summary>
	public void RecordChangingMoney( Currency currency, float v, LogEntryReasons reason )
	{
		if( v == 0 ) return;
		StatLogEntryTypes entryType = StatLogEntryTypes.GoldCheat;

		switch( currency ) {
			case Currency.Gold:
				entryType = (StatLogEntryTypes) ((int) reason + (int) StatLogEntryTypes.GoldCardBuy);
				break;
			case Currency.Silver:
				entryType = (StatLogEntryTypes) ((int) reason + (int) StatLogEntryTypes.SilverCardBuy);
				break;
			case Currency.PWGold:
				entryType = StatLogEntryTypes.PWGoldCardBuy;
				break;
		}

		ValueLogEntry logEntry = new ValueLogEntry
		{
			playerProgress = GetPlayerProgress(),
			entryType = entryType,
			strValue = v.ToString()
		};
		RecordLogEntry( logEntry );
	}

	public void RecordLevelUp( int newLevel )
	{
		var logEntry = new ValueLogEntry
		{
			playerProgress = GetPlayerProgress(),
			entryType = StatLogEntryTypes.LevelUp,
			strValue = newLevel.ToString()
		};
		RecordLogEntry( logEntry );
	}

	/// <summary>
	/// MakeKontagentLog treats exactly "100" as a finished install and any other value as a partial
	/// percentage.
	/// </summary>
	public void RecordDownloadGame( int percent )
	{
		var logEntry = new ValueLogEntry
		{
			playerProgress = GetPlayerProgress(),
			entryType = StatLogEntryTypes.DownloadGame,
			strValue = percent.ToString(),
		};
		RecordLogEntry( logEntry );
	}

	public void RecordPanelEntered( string panelName )
	{
		var logEntry = new ValueLogEntry
		{
			playerProgress = GetPlayerProgress(),
			entryType = StatLogEntryTypes.PanelEntered,
			strValue = panelName,
		};
		RecordLogEntry( logEntry );
	}

	public void RecordNameChosen( string name )
	{
		var logEntry = new ValueLogEntry
		{
			playerProgress = GetPlayerProgress(),
			entryType = StatLogEntryTypes.NameChosen,
			strValue = name,
		};
		RecordLogEntry( logEntry );
	}

	public void RecordTalentBuy( string talentKey )
	{
		var logEntry = new ValueLogEntry
		{
			playerProgress = GetPlayerProgress(),
			entryType = StatLogEntryTypes.TalentBuy,
			strValue = talentKey,
		};
		RecordLogEntry( logEntry );
	}

	/// <summary>
	/// playerProgress is not set here, so it keeps the empty default from StatLogEntry.
	/// </summary>
	public void RecordClickPlay()
	{
		var logEntry = new StatLogEntry
		{
			entryType = StatLogEntryTypes.ClickPlay
		};
		RecordLogEntry( logEntry );
	}

	/// <summary>
	/// Detaches from GameManager when a level unloads, if one exists, so a later level's events are
	/// not handled through the old subscription.
	/// </summary>
	void HandleLevelManager_LevelUnloading( object sender, EventArgs e )
	{
		if( GameManager.Exists ) {
			GameManager.Instance.onStateChanged -= Handle_gameManageronStateChanged;
			GameManager.Instance.onPlayStateChanged -= Handle_gameManageronPlayStateChanged;
		}
	}

	/// <summary>
	/// Removing before adding means repeated loads leave only one subscription per handler.
	/// Removing a delegate that is not attached does nothing.
	/// </summary>
	void HandleLevelManager_LevelLoaded( object sender, EventArgs e )
	{
		if( GameManager.Exists ) {
			GameManager.Instance.onStateChanged -= Handle_gameManageronStateChanged;
			GameManager.Instance.onStateChanged += Handle_gameManageronStateChanged;
			GameManager.Instance.onPlayStateChanged -= Handle_gameManageronPlayStateChanged;
			GameManager.Instance.onPlayStateChanged += Handle_gameManageronPlayStateChanged;
		}
	}

	/// <summary>
	/// Ignored when no session is open. The sender carries the play state as a boxed int. The event
	/// args are cast with as, so args of an unexpected type arrive as null and the callee returns
	/// without doing anything.
	/// </summary>
	void Handle_gameManageronPlayStateChanged( object sender, EventArgs e )
	{
		if( _currentEntry == null ) return;
		switch( (GamePlayStates) (int) sender ) {
			case GamePlayStates.UpgradeTower:
				UpgradeTower( e as UpgradeTowerEventArgs );
				break;
			case GamePlayStates.BuiltTower:
				BuildTower( e as EntitySelectedEventArgs );
				break;
			case GamePlayStates.SellTower:
				SellTower( e as EntitySelectedEventArgs );
				break;
			case GamePlayStates.ApplyMagic:
				ApplyMagic( e as EntitySelectedEventArgs );
				break;
		}
	}

	/// <summary>
	/// The sender carries the state as a boxed int. Reset, Lose, Win and Exit all close the session
	/// and record that state as its result.
	/// </summary>
	void Handle_gameManageronStateChanged( object sender, EventArgs e )
	{
		GameStates value = (GameStates) (int) sender;
		switch( value ) {
			case GameStates.Start:
				InitSessionEntry();
				break;
			case GameStates.Pause:
				PauseCurrentSession();
				break;
			case GameStates.Resume:
				ResumeCurrentSession();
				break;
			case GameStates.Reset:
			case GameStates.Lose:
			case GameStates.Win:
			case GameStates.Exit:
				OverCurrentSession( value );
				break;
		}
	}

	/// <summary>
	/// Linear search by card key that returns the first match. Returns null when no session is open
	/// or the card was not in the magic deck at Start.
	/// </summary>
	ObjectUsage<Card> GetMagicUsage( Cards key )
	{
		if( _currentEntry == null ) return null;
		return _currentEntry.magic.FirstOrDefault( delegate( ObjectUsage<Card> item ) { return item.target.Key == key; } );
	}


	TowerUsage GetTowerUsage( Cards key )
	{
		if( _currentEntry == null ) return null;
		return _currentEntry.towers.FirstOrDefault( delegate( TowerUsage item ) { return item.target.Key == key; } );
	}


	/// <summary>
	/// Only cards that were in the tower list at Start are counted; other keys are ignored.
	/// </summary>
	void BuildTower( EntitySelectedEventArgs args )
	{
		if( args == null ) return;
		var usage = GetTowerUsage( args.selectedType );
		if( usage != null ) usage.count++;
	}

	void ApplyMagic( EntitySelectedEventArgs args )
	{
		if( args == null ) return;
		var usage = GetMagicUsage( args.selectedType );
		if( usage != null ) usage.count++;
	}

	void SellTower( EntitySelectedEventArgs args )
	{
		if( args == null ) return;
		var usage = GetTowerUsage( args.selectedType );
		if( usage != null ) usage.sell++;
	}

	/// <summary>
	/// Only upgrade levels 1 and 2 are counted; any other level leaves the usage unchanged.
	/// </summary>
	void UpgradeTower( UpgradeTowerEventArgs args )
	{
		if( args == null ) return;
		var usage = GetTowerUsage( args.TowerKey );
		if( usage != null ) {
			if( args.UpgradeLevel == 1 ) usage.up1++;
			else if( args.UpgradeLevel == 2 ) usage.up2++;
		}
	}

	/// <summary>
	/// Adds the last running segment to the duration only if the session is not paused. For
	/// example, a timer set at 10.0 and ended at 25.7 adds 15 whole seconds. For non-random modes,
	/// a Win or Lose copies the profile's win or loss count for the level into resultParam, which
	/// MakeKontagentLog uses to detect the first mission. Clearing _currentEntry makes later play
	/// events and pauses do nothing until the next Start.
	/// </summary>
	void OverCurrentSession( GameStates state )
	{
		if( _currentEntry == null ) return;
		_currentEntry.playerProgress = GetPlayerProgress();
		_currentEntry.result = state;
		if( !_paused ) _currentEntry.duration += (int) ( UnityEngine.Time.realtimeSinceStartup - _timer );
		if( !_currentEntry.mode.IsRandom() ) {
			if( state == GameStates.Lose || state == GameStates.Win ) {
				var statistic = ProfileManager.Instance.Profile.GetLevelStatistic( _currentEntry.levelKey, _currentEntry.mode );
				if( statistic != null )
					_currentEntry.resultParam = ( state == GameStates.Win ) ? statistic.Wins : statistic.Loses;
			}
		}

		RecordLogEntry( _currentEntry );
		_currentEntry = null;
	}

	/// <summary>
	/// Restarts the timing segment from now and clears the paused flag.
	/// </summary>
	void ResumeCurrentSession()
	{
		_timer = UnityEngine.Time.realtimeSinceStartup;
		_paused = false;
	}

	/// <summary>
	/// The paused check prevents a second Pause from adding the same interval twice.
	/// </summary>
	void PauseCurrentSession()
	{
		if( _currentEntry == null || _paused ) return;
		_currentEntry.duration += (int) ( UnityEngine.Time.realtimeSinceStartup - _timer );
		_paused = true;
	}

	/// <summary>
	/// Replaces any open session without recording it. Tower-deck cards become TowerUsage and
	/// magic-deck cards become plain ObjectUsage. Empty slots are skipped.
	/// </summary>
	void InitSessionEntry()
	{
		_currentEntry = new SessionLogEntry();

		_currentEntry.levelKey = LevelManager.Instance.CurrentLevelKey;
		_currentEntry.mode = LevelManager.Instance.CurrentMode;
		_currentEntry.result = GameStates.None;

		List<ObjectUsage<Card>> usages = new List<ObjectUsage<Card>>();
		foreach( DeckSlot slot in ProfileManager.Instance.Profile.TowerDeck.Order ) {
			if( slot.Card != null ) {
				usages.Add( new TowerUsage
				{
					target = slot.Card,
				} );
			}
		}

		foreach( DeckSlot slot in ProfileManager.Instance.Profile.MagicDeck.Order ) {
			if( slot.Card != null ) {
				usages.Add( new ObjectUsage<Card>
				{
					target = slot.Card,
				} );
			}
		}

		// Which list a card goes into follows its Params.Category, not the deck it came from.
		// Cards of any other category are dropped.
		_currentEntry.magic = ( from u in usages
							  where u.target.Params.Category == CardCategories.Magic
							  select u ).ToArray();

		_currentEntry.towers = ( from u in usages
								 where u.target.Params.Category == CardCategories.Tower
								 select u as TowerUsage ).ToArray();
		// Starts the first timing segment of the new session.
		_timer = UnityEngine.Time.realtimeSinceStartup;
		_paused = false;
	}

	/// <summary>
	/// Sets the platform. The analytics rows are attached only when at least one was built;
	/// otherwise any existing value stays.
	/// </summary>
	void RecordLogEntry( StatLogEntry logEntry )
	{
		logEntry.platform = Platforms.platform;

		KontagentLogParam[] kp = MakeKontagentLog( logEntry );
		if( kp != null && kp.Length > 0 ) logEntry.kontagentLogParams = kp;
	}

	/// <summary>
	/// Builds zero, one or two analytics rows for an entry. The initial capacity of 2 covers a
	/// session that adds a first-mission row. Types with no case here, such as CardSell, produce no
	/// rows.
	/// </summary>
	KontagentLogParam[] MakeKontagentLog( StatLogEntry logEntry )
	{
		List<KontagentLogParam> klp = new List<KontagentLogParam>( 2 );
		switch( logEntry.entryType ) {
			case StatLogEntryTypes.DownloadGame:
				KontagentLogParam p1 = new KontagentLogParam();
				klp.Add( p1 );
				ValueLogEntry dLogEntry = logEntry as ValueLogEntry;
				p1.st1 = "Conversion";
				p1.st2 = "3 Download Game";
				// For example, "40" becomes "40% downloaded".
				if( dLogEntry.strValue == "100" ) {
					p1.n = "Installation complete";
				} else {
					p1.n = dLogEntry.strValue + "% downloaded";
				}
				break;

			case StatLogEntryTypes.Session:
				KontagentLogParam p2 = new KontagentLogParam();
				klp.Add( p2 );
				SessionLogEntry ssLogEntry = logEntry as SessionLogEntry;
				// A win or loss in Level01 Normal with resultParam 0 adds a second row from a
				// recursive call. That row comes after the battle row, which was added first.
				if( ssLogEntry.levelKey == "Level01" && ssLogEntry.mode == GameModes.Normal ) {
					if( ssLogEntry.result == GameStates.Win && ssLogEntry.resultParam == 0 ) {
						klp.AddRange( MakeKontagentLog( new StatLogEntry { entryType = StatLogEntryTypes.CompleteFirstMission } ) );
					} else if( ssLogEntry.result == GameStates.Lose && ssLogEntry.resultParam == 0 ) {
						klp.AddRange( MakeKontagentLog( new StatLogEntry { entryType = StatLogEntryTypes.FailedFirstMission } ) );
					}
				}

				p2.st1 = "Battle";
				// Joins the level key and the mode's enum name, for example "Level01_Normal".
				p2.st2 = ssLogEntry.levelKey + "_" + ssLogEntry.mode;
				p2.v = ssLogEntry.resultParam;
				p2.n = ssLogEntry.result.ToString();
				break;
			case StatLogEntryTypes.LevelUp:
				KontagentLogParam p3 = new KontagentLogParam();
				klp.Add( p3 );
				ValueLogEntry towerLevelLogEntry = logEntry as ValueLogEntry;
				p3.st1 = "Level";
				// The level number is appended without a separator, for example "Level_Up5".
				p3.n = "Level_Up" + towerLevelLogEntry.strValue;
				break;
			case StatLogEntryTypes.CardEvol:
				KontagentLogParam p4 = new KontagentLogParam();
				klp.Add( p4 );
				CardEvolLogEntry cEvolLogEntry = logEntry as CardEvolLogEntry;
				p4.st1 = "Craft";
				p4.st2 = "Evolution";
				p4.n = cEvolLogEntry.card1.Key.ToString();
				break;
			case StatLogEntryTypes.CardFuse:
				KontagentLogParam p5 = new KontagentLogParam();
				klp.Add( p5 );
				CardFuseLogEntry cFuseLogEntry = logEntry as CardFuseLogEntry;
				p5.st1 = "Craft";
				p5.st2 = "Fusion";
				p5.n = cFuseLogEntry.targetCard.Key.ToString();
				break;
			case StatLogEntryTypes.GoldCardBuy:
			case StatLogEntryTypes.GoldCardSell:
			case StatLogEntryTypes.GoldCardEvol:
			case StatLogEntryTypes.GoldCardFuse:
			case StatLogEntryTypes.GoldCardGet:
			case StatLogEntryTypes.GoldLevelWin:
			case StatLogEntryTypes.GoldLevelUp:
			case StatLogEntryTypes.GoldTalentBuy:
			case StatLogEntryTypes.GoldChanceBuy:
			case StatLogEntryTypes.GoldTutorial:
			case StatLogEntryTypes.GoldCheat:
				{
					KontagentLogParam p6 = new KontagentLogParam();
					klp.Add( p6 );
					ValueLogEntry dLogEntry1 = logEntry as ValueLogEntry;
					p6.st1 = "Economics";
					p6.n = "Bonus_Gold";
					// Needs strValue to be whole-number text; a value like "2.5" makes int.Parse
					// throw a FormatException.
					p6.v = int.Parse( dLogEntry1.strValue );
				}
				break;
			case StatLogEntryTypes.SilverCardBuy:
			case StatLogEntryTypes.SilverCardSell:
			case StatLogEntryTypes.SilverCardEvol:
			case StatLogEntryTypes.SilverCardFuse:
			case StatLogEntryTypes.SilverCardGet:
			case StatLogEntryTypes.SilverLevelWin:
			case StatLogEntryTypes.SilverLevelUp:
			case StatLogEntryTypes.SilverTalentBuy:
			case StatLogEntryTypes.SilverChanceBuy:
			case StatLogEntryTypes.SilverTutorial:
			case StatLogEntryTypes.SilverCheat:
				{
					KontagentLogParam p6 = new KontagentLogParam();
					klp.Add( p6 );
					ValueLogEntry dLogEntry1 = logEntry as ValueLogEntry;
					p6.st1 = "Economics";
					p6.n = "Bonus_Silver";
					p6.v = int.Parse( dLogEntry1.strValue );
				}
				break;
			case StatLogEntryTypes.PWGoldCardBuy:
				KontagentLogParam p6_ = new KontagentLogParam();
				klp.Add( p6_ );
				ValueLogEntry dLogEntry1_ = logEntry as ValueLogEntry;
				p6_.st1 = "Economics";
				p6_.n = "Gold";
				p6_.v = int.Parse( dLogEntry1_.strValue );
				break;

			// The row is added only when the category maps to a label (Booster, Tower, Magic or
			// Enchant) and the shop currency is Silver or Gold.
			case StatLogEntryTypes.CardBuy:
				KontagentLogParam p7 = new KontagentLogParam();
				CardTradeLogEntry buyLogEntry = logEntry as CardTradeLogEntry;
				Currency currency = buyLogEntry.target.Params.CurrencyInShop;
				if( buyLogEntry.target.Params.Category == CardCategories.Booster ) p7.st2 = "Booster";
				else if( buyLogEntry.target.Params.Category == CardCategories.Booster ) p7.st2 = "Chest";
				else if( buyLogEntry.target.Params.Category == CardCategories.Tower ) p7.st2 = "Tower";
				else if( buyLogEntry.target.Params.Category == CardCategories.Magic ) p7.st2 = "Magic";
				else if( buyLogEntry.target.Params.Category == CardCategories.Enchant ) p7.st2 = "Enchant";

				if( currency == Currency.Silver ) p7.st1 = "Bonus_Silver_Buy";
				else if( currency == Currency.Gold ) p7.st1 = "Bonus_Gold_Buy";

				if( !string.IsNullOrEmpty( p7.st1 ) && !string.IsNullOrEmpty( p7.st2 ) ) {
					p7.n = buyLogEntry.target.Params.CardSL.logName;
					p7.v = 1;
					klp.Add( p7 );
				}
				break;
			case StatLogEntryTypes.PanelEntered:
				KontagentLogParam p8 = new KontagentLogParam();
				klp.Add( p8 );
				ValueLogEntry panelEnteredLogEntry = logEntry as ValueLogEntry;
				p8.st1 = "Main Options";
				p8.st2 = "Opened";
				p8.n = panelEnteredLogEntry.strValue;
				break;
			case StatLogEntryTypes.TalentBuy:
				KontagentLogParam p9 = new KontagentLogParam();
				klp.Add( p9 );
				ValueLogEntry talentBuyLogEntry = logEntry as ValueLogEntry;
				p9.st1 = "RPG";
				p9.st2 = "Buy Talant";
				p9.n = talentBuyLogEntry.strValue;
				break;
			case StatLogEntryTypes.NameChosen:
				KontagentLogParam p10 = new KontagentLogParam();
				klp.Add( p10 );
				p10.st1 = "Conversion";
				p10.st2 = "4 First Entered";
				p10.n = "Choose name complete";
				break;

			case StatLogEntryTypes.CompleteFirstMission:
				KontagentLogParam p11 = new KontagentLogParam();
				klp.Add( p11 );
				p11.st1 = "Conversion";
				p11.st2 = "4 First Entered";
				p11.n = "Complete First Mission";
				break;
			case StatLogEntryTypes.FailedFirstMission:
				KontagentLogParam p12 = new KontagentLogParam();
				klp.Add( p12 );
				p12.st1 = "Conversion";
				p12.st2 = "4 First Entered";
				p12.n = "Failed First Mission";
				break;
			case StatLogEntryTypes.ClickPlay:
				KontagentLogParam p13 = new KontagentLogParam();
				klp.Add( p13 );
				p13.st1 = "Conversion";
				p13.st2 = "4 First Entered";
				p13.n = "Click to Play ingame";
				break;
		}
		// Returns null rather than an empty array when no rows were built.
		return ( klp.Count == 0 ) ? null : klp.ToArray();
	}

	/// <summary>
	/// The open session; it is null before Start and after the session ends.
	/// </summary>
	SessionLogEntry _currentEntry = null;
	/// <summary>
	/// The realtimeSinceStartup value when the current timing segment began.
	/// </summary>
	float _timer = 0f;
	/// <summary>
	/// True between Pause and Resume, so that time spent paused is not counted.
	/// </summary>
	bool _paused = false;

	static StatisticsManager _instance = null;
}
