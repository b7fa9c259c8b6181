using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.model;
using com.fenbenix.td.statistics;
using com.fenbenix.td.utils.pool;

/// <summary>
/// The level session: its game state and play state (each change is raised with the new state
/// boxed as the sender), the player's Gold and Lives on its modifierComponent, the session
/// statistics, and the shared pools of affects and abilities.
/// </summary>
public class GameManager : GameEntity
{
	private static GameManager s_Instance;

	private GameStates _currentGameState = GameStates.None;
	private GamePlayStates _currentPlayState = GamePlayStates.None;
	private GameStates _stateBeforePause = GameStates.None;

	private ReusableObjectPool<Affect> _affectsPool;
	private ReusableObjectPool<Ability> _abilityPool;

	/// <summary>
	/// Seconds between the game over and the Win or Lose panel; "gameOverDelay" in the preferences.
	/// </summary>
	public float gameOverDelay = 2.0f;

	public event EventHandler onStateChanged;
	public event EventHandler onPlayStateChanged;

	public static GameManager Instance
	{
		get { return s_Instance; }
	}

	public static bool Exists
	{
		get { return s_Instance != null; }
	}

	public GameStates currentGameState
	{
		get { return _currentGameState; }
	}

	public GamePlayStates currentPlayState
	{
		get { return _currentPlayState; }
	}

	/// <summary>
	/// The running session's statistics; null outside a session and once the result is sent.
	/// </summary>
	public SessionState SessionState { get; set; }

	public ReusableObjectPool<Affect> affectsPool
	{
		get { return _affectsPool; }
	}

	/// <summary>
	/// The argument of GetFreeObject is the AbilitySettingsSL of the ability to create, or an
	/// object[] holding it (the constructor's arguments, as AbilityComponent passes them).
	/// </summary>
	public ReusableObjectPool<Ability> AbilityPool
	{
		get { return _abilityPool; }
	}

	public override void Awake()
	{
		s_Instance = this;

		// The player's Gold and Lives live on the GameManager's own modifier component.
		if (null == GetComponent<ModifierComponent>())
			gameObject.AddComponent<ModifierComponent>();

		base.Awake();

		_modifierComponent.onModifierApplied += ModifierHasChanged;
		_modifierComponent.onModifierUnapplied += ModifierHasChanged;

		if (GlobalPreferences.Instance != null)
			gameOverDelay = GlobalPreferences.Instance.GetValue(PreferenceNames.GAME_OVER_DELAY, gameOverDelay.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToFloat();

		_affectsPool = new ReusableObjectPool<Affect>(new DefaultCreator<Affect>(arg => CreateAffect()), null);
		_abilityPool = new ReusableObjectPool<Ability>(new DefaultCreator<Ability>(arg => Ability.CreateAbility((AbilitySettingsSL)(arg is object[] ? ((object[])arg)[0] : arg))), null);
	}

	public void OnDestroy()
	{
		if (s_Instance == this)
			s_Instance = null;
	}

	/// <summary>
	/// An affect object: a trigger sphere with a kinematic body, the proxy that forwards its
	/// triggers, its modifier and ability components and an "FX" child for the effects.
	/// </summary>
	private Affect CreateAffect()
	{
		GameObject go = new GameObject("Affect");
		GameObject fx = new GameObject("FX");
		fx.transform.parent = go.transform;

		SphereCollider sphere = go.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.isKinematic = true;
		go.AddComponent<ProxyBehaivour>();
		go.AddComponent<ModifierComponent>();
		go.AddComponent<AbilityComponent>();

		return go.AddComponent<Affect>();
	}

	public void SetState(GameStates newState)
	{
		SetState(newState, EventArgs.Empty);
	}

	/// <summary>
	/// Raises onStateChanged with the boxed state and e. Initializing sets up the session from
	/// the current level and goes on through Initialized, Loading and Loaded to Ready; Start goes
	/// on to Play; Pause stops the session (its creeps, towers and waves run in Play only, and
	/// the time goes on for the HUD), Resume goes on to Play when the pause came from Play; Win
	/// and Lose close the session's statistics; Win, Lose and Exit (before either) are the level
	/// manager's last session result, which the map reads after the level; Reset starts the level again.
	/// </summary>
	public void SetState(GameStates newState, EventArgs e)
	{
		switch (newState)
		{
			case GameStates.Initializing:
				InitSession();
				break;
			case GameStates.Pause:
				if (_currentGameState != GameStates.Pause)
					_stateBeforePause = _currentGameState;
				if (null != SessionState)
					SessionState.Pause(Gold, Lives, 0);
				break;
			case GameStates.Resume:
				if (null != SessionState)
					SessionState.Resume();
				break;
			case GameStates.Win:
			case GameStates.Lose:
				if (null != SessionState)
					SessionState.Over(newState, Gold, Lives, 0);
				LevelManager.Instance.LastSessionResult = newState;
				break;
			case GameStates.Exit:
				// A session left before its end; one won or lost keeps its result.
				if (LevelManager.Instance.LastSessionResult == GameStates.None)
					LevelManager.Instance.LastSessionResult = newState;
				break;
		}

		_currentGameState = newState;

		EventHandler handler = onStateChanged;
		if (handler != null)
			handler(newState, e ?? EventArgs.Empty);

		switch (newState)
		{
			case GameStates.Initializing:
				SetState(GameStates.Initialized, EventArgs.Empty);
				SetState(GameStates.Loading, EventArgs.Empty);
				SetState(GameStates.Loaded, EventArgs.Empty);
				SetState(GameStates.Ready, EventArgs.Empty);
				break;
			case GameStates.Start:
				// The level's music and ambient, which AudioManager keys by the level's key.
				if (null != AudioManager.Instance && null != LevelManager.Instance && null != LevelManager.Instance.CurrentLevel)
					AudioManager.Instance.StartMusic(MusicList.GAME_MUSIC, LevelManager.Instance.CurrentLevel.LevelSL.key);
				SetState(GameStates.Play, EventArgs.Empty);
				break;
			case GameStates.Resume:
				if (_stateBeforePause == GameStates.Play)
					SetState(GameStates.Play, EventArgs.Empty);
				break;
			case GameStates.Reset:
				Time.timeScale = 1.0f;
				SetState(GameStates.Initializing, EventArgs.Empty);
				break;
		}
	}

	public void SetPlayState(GamePlayStates newState)
	{
		SetPlayState(newState, EventArgs.Empty);
	}

	/// <summary>
	/// Raises onPlayStateChanged with the boxed play state and e.
	/// </summary>
	public void SetPlayState(GamePlayStates newState, EventArgs e)
	{
		_currentPlayState = newState;

		EventHandler handler = onPlayStateChanged;
		if (handler != null)
			handler(newState, e ?? EventArgs.Empty);
	}

	/// <summary>
	/// The extra gold a kill gives through the IncreaseKillBonusMoney talent: a percent of the
	/// kill's gold, or a fixed amount; 0 without the talent.
	/// </summary>
	public int CountKillPrimeBonus(float killGold)
	{
		if (null == ProfileManager.Instance || null == ProfileManager.Instance.Profile)
			return 0;

		ModifierField field = BaseTalent.Instance.GetStaticModField(TalentsNameTypes.IncreaseKillBonusMoney);
		if (null == field)
			return 0;

		if (field.valueType.type == ModifierValueTypes.isPercent)
			return (int)(killGold * field.modValue / 100.0f);

		return (int)field.modValue;
	}

	private float Gold
	{
		get { return GetField(ModifierFieldTypes.Gold); }
	}

	private float Lives
	{
		get { return GetField(ModifierFieldTypes.Lives); }
	}

	private float GetField(ModifierFieldTypes type)
	{
		if (null == _modifierComponent || _modifierComponent.isEmpty || !_modifierComponent.currentModifier.HasModifierField(type))
			return 0;
		return _modifierComponent.currentModifier.GetFieldByType(type).modValue;
	}

	/// <summary>
	/// Gold and Lives from the current level (plus a generated level's modifier and the
	/// start-gold talent), and a new SessionState over the decks.
	/// </summary>
	private void InitSession()
	{
		Time.timeScale = 1.0f;
		_currentPlayState = GamePlayStates.None;

		LevelStatistic level = null != LevelManager.Instance ? LevelManager.Instance.CurrentLevel : null;
		LevelSL levelSL = null != level ? level.LevelSL : null;
		if (null == levelSL)
			return;

		Profile profile = null != ProfileManager.Instance ? ProfileManager.Instance.Profile : null;
		Modifier start = new Modifier();
		start.AddField(CreateField(ModifierFieldTypes.Gold, levelSL.gold));
		start.AddField(CreateField(ModifierFieldTypes.Lives, levelSL.health));
		if (null != levelSL.grindMap && null != levelSL.grindMap.modifier)
			start = start + levelSL.grindMap.modifier.GetModifier();
		// The bought start-gold talent (IncreaseLevelStartMoney) adds its gold to the level's.
		ModifierSL talent = null != profile ? BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.IncreaseLevelStartMoney) : null;
		if (null != talent)
			start = start + talent.GetModifier();
		_modifierComponent.ApplyModifier(start, true);

		if (null != profile)
		{
			SessionState = new SessionState(level, Gold, Lives,
				profile.GetCardsInDeck(CardCategories.Tower), profile.GetCardsInDeck(CardCategories.Magic));
		}
	}

	private static ModifierField CreateField(ModifierFieldTypes type, float value)
	{
		ModifierField field = new ModifierField();
		field.modType = type;
		field.modValue = value;
		field.isApplyToDefault = false;
		field.valueType.type = ModifierValueTypes.isRealValue;
		// From 0 up without a bound: saving the start values as defaults would otherwise cap them.
		field.maxValue = float.MaxValue;
		return field;
	}

	/// <summary>
	/// Each Gold / Lives change of the player goes out through onModFieldValueChanged with the
	/// field's new value.
	/// </summary>
	private void ModifierHasChanged(Modifier changed)
	{
		Modifier current = _modifierComponent.currentModifier;
		foreach (ModifierFieldTypes type in new List<ModifierFieldTypes>(changed.fields.Keys))
		{
			if (current.HasModifierField(type))
				OnModFieldChanged(new ModifierFieldChangeEventArgs(current.GetFieldByType(type)));
		}
	}

	/// <summary>
	/// Running out of lives during play ends the level with Lose.
	/// </summary>
	protected override void OnModFieldChanged(ModifierFieldChangeEventArgs e)
	{
		base.OnModFieldChanged(e);

		if (null != e.field && e.field.modType == ModifierFieldTypes.Lives && e.field.modValue <= 0
			&& (_currentGameState == GameStates.Play || _currentGameState == GameStates.Resume))
		{
			SetState(GameStates.GameOver, new GameStateEventArgs(GameStates.Lose, 0.0f));
			SetState(GameStates.Lose, new GameStateEventArgs(GameStates.Lose, gameOverDelay));
			SetPlayState(GamePlayStates.None, EventArgs.Empty);
		}
	}
}
