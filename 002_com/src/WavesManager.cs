using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.level;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.pool;

/// <summary>
/// Runs the level's waves. The stages of the level's waves data follow each other: a build stage
/// lasts its time, a battle stage spawns its waves one after another (each waveDelay seconds
/// after the previous one has spawned all its creeps, a creep every spawnTimer seconds) and ends
/// when every creep is dead or through. After the last stage the level is won.
/// </summary>
public class WavesManager : BaseMediator
{
	private static WavesManager s_Instance;

	private Waves _waves;
	private StageSL[] _stages;
	private int _stageIndex = -1;
	private WaveState[] _stageWaves = new WaveState[0];
	private int _nextWaveIndex;
	private float _nextWaveStartTime = float.MaxValue;
	private int _pendingSpawns;
	private bool _isActive;
	private float _stageTime;
	private float _globalPlayTime;
	private ReusableObjectPool<BaseEnemyEntity> _enemyPool;

	/// <summary>
	/// Multiplies every creep's health; the level's difficultyCoef.
	/// </summary>
	public float DifficultyCoef = 1.0f;

	/// <summary>
	/// Kills give their gold to the player.
	/// </summary>
	public bool PrimeForKillsEnabled = true;

	/// <summary>
	/// Set while a kill-all spell hits every creep, so dying transporters spawn nothing.
	/// </summary>
	public bool KillAllInProgress { get; private set; }

	/// <summary>
	/// Set by a dying creep that will spawn others; the stage does not end before they come.
	/// </summary>
	public bool spawningEnemies;

	/// <summary>
	/// e is a WaveChangedEventArgs: the wave just started and the stage's waves.
	/// </summary>
	public event EventHandler<WaveChangedEventArgs> onWaveChanged;

	/// <summary>
	/// e is a WaveChangedEventArgs: the wave whose creeps are all dead or through, and the last one.
	/// </summary>
	public event EventHandler<WaveChangedEventArgs> onWaveKilled;

	public event EventHandler<StageChangedEventArgs> onStageChanged;

	public static WavesManager Instance
	{
		get { return s_Instance; }
	}

	public static bool Exists
	{
		get { return s_Instance != null; }
	}

	public bool isActive
	{
		get { return _isActive; }
	}

	/// <summary>
	/// Seconds played in the current stage.
	/// </summary>
	public float StageTime
	{
		get { return _stageTime; }
	}

	/// <summary>
	/// Seconds played in the level (paused time not counted).
	/// </summary>
	public float GlobalPlayTime
	{
		get { return _globalPlayTime; }
	}

	public StageSL CurrentTimerStage
	{
		get { return (_stages != null && _stageIndex >= 0 && _stageIndex < _stages.Length) ? _stages[_stageIndex] : null; }
	}

	public WaveState[] StageWaves
	{
		get { return _stageWaves; }
	}

	/// <summary>
	/// The wave started last in this stage, or null.
	/// </summary>
	public WaveState CurrentWaveState
	{
		get { return _nextWaveIndex > 0 && _nextWaveIndex <= _stageWaves.Length ? _stageWaves[_nextWaveIndex - 1] : null; }
	}

	/// <summary>
	/// The wave to come next in this stage, or null.
	/// </summary>
	public WaveState NextWaveState
	{
		get { return _nextWaveIndex < _stageWaves.Length ? _stageWaves[_nextWaveIndex] : null; }
	}

	/// <summary>
	/// Creeps by type name; the argument of GetFreeObject is the creep type.
	/// </summary>
	public ReusableObjectPool<BaseEnemyEntity> EnemyPool
	{
		get { return _enemyPool; }
	}

	public override void Awake()
	{
		base.Awake();
		s_Instance = this;
		_enemyPool = new ReusableObjectPool<BaseEnemyEntity>(new DefaultCreator<BaseEnemyEntity>(arg => CreateEnemy(arg as string)), null);
		if (GameManager.Exists)
			GameManager.Instance.onStateChanged += GameStateHasChanged;
	}


	public void OnDestroy()
	{
		if (GameManager.Exists)
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
		if (s_Instance == this)
			s_Instance = null;
	}

	private BaseEnemyEntity CreateEnemy(string enemyType)
	{
		GameObject prefab = string.IsNullOrEmpty(enemyType) ? null : Library.instance.GetCreepByName(enemyType);
		if (null == prefab)
			return null;

		GameObject go = (GameObject)Instantiate(prefab);
		BaseEnemyEntity enemy = go.GetComponent<BaseEnemyEntity>();
		if (null == enemy)
			return null;
		enemy.creepType = enemyType;
		enemy.WarmUp();
		return enemy;
	}

	private void GameStateHasChanged(object state, EventArgs e)
	{
		switch ((GameStates)state)
		{
			case GameStates.Initialized:
				InitWaves();
				break;
			case GameStates.Play:
				if (_stageIndex < 0)
					StartStage(0);
				_isActive = true;
				break;
			case GameStates.GameOver:
			case GameStates.Win:
			case GameStates.Lose:
			case GameStates.Stop:
			case GameStates.Exit:
			case GameStates.Reset:
				_isActive = false;
				break;
		}
	}

	/// <summary>
	/// Takes the current level's waves and resets the timers; the stages start at Play.
	/// </summary>
	private void InitWaves()
	{
		_isActive = false;
		_stageIndex = -1;
		_stageWaves = new WaveState[0];
		_nextWaveIndex = 0;
		_stageTime = 0;
		_globalPlayTime = 0;
		_pendingSpawns = 0;
		spawningEnemies = false;
		KillAllInProgress = false;

		foreach (BaseEnemyEntity enemy in new List<BaseEnemyEntity>(_enemyPool.BusyObjects))
		{
			enemy.Deactivate();
			_enemyPool.ReleaseObject(enemy);
		}

		LevelSL levelSL = (null != LevelManager.Instance && null != LevelManager.Instance.CurrentLevel) ? LevelManager.Instance.CurrentLevel.LevelSL : null;
		_waves = null != levelSL ? levelSL.waves : null;
		_stages = (null != _waves && null != _waves.timers) ? _waves.timers : new StageSL[0];
		DifficultyCoef = null != levelSL ? levelSL.difficultyCoef : 1.0f;

		if (null != _waves && null != MapManager.Instance && null != MapManager.Instance.PathManager)
			MapManager.Instance.PathManager.InitWays(_waves.ways);
	}

	private void StartStage(int index)
	{
		_stageIndex = index;
		_stageTime = 0;
		_nextWaveIndex = 0;

		StageSL stage = CurrentTimerStage;
		if (null == stage)
		{
			_stageWaves = new WaveState[0];
			return;
		}

		stage.stageIndex = index;
		stage.startTime = _globalPlayTime;
		stage.endTime = stage.startTime + stage.time;

		List<WaveState> states = new List<WaveState>();
		// Each wave's planned stage time, by which the HUD's time line places it as the stage
		// starts: the first waveDelay in, each next waveDelay after the one before spawned its last.
		float plannedTime = 0;
		if (null != stage.waveIndexes && null != _waves.OrderedWaves)
		{
			foreach (WaveIndexSL waveIndex in stage.waveIndexes)
			{
				if (waveIndex.index < 0 || waveIndex.index >= _waves.OrderedWaves.Length)
					continue;

				Wave wave = _waves.OrderedWaves[waveIndex.index];
				WaySL way = null != wave.way ? (_waves.GetWayWithIndex(wave.way.index) ?? wave.way) : null;
				WaveState waveState = new WaveState(wave, way);
				waveState.key = stage.stageIndex + "_" + states.Count;
				waveState.waveIndex = waveIndex.index;
				waveState.killedCount = 0;
				plannedTime += wave.waveDelay;
				waveState.playTimeWhenSpawn = plannedTime;
				plannedTime += SpawnDuration(wave);
				states.Add(waveState);
			}
		}
		_stageWaves = states.ToArray();
		_nextWaveStartTime = _stageWaves.Length > 0 ? _globalPlayTime + _stageWaves[0].Wave.waveDelay : float.MaxValue;

		if (null != onStageChanged)
			onStageChanged(this, new StageChangedEventArgs(stage, index, _stageWaves));
	}

	public override void Update()
	{
		base.Update();
		// The waves' clock stands while the session is not in Play (a pause).
		if (!_isActive || GameManager.Instance.currentGameState != GameStates.Play)
			return;

		float dt = Time.deltaTime;
		_globalPlayTime += dt;
		_stageTime += dt;

		StageSL stage = CurrentTimerStage;
		if (null == stage)
			return;

		if (stage.type == StageType.Build)
		{
			if (_stageTime >= stage.time)
				NextStage();
			return;
		}

		if (NextWaveState != null && _globalPlayTime >= _nextWaveStartTime)
			StartNextWave();

		foreach (WaveState waveState in _stageWaves)
		{
			if (waveState.isRunning)
				SpawnWaveCreeps(waveState);
		}

		if (NextWaveState != null && _nextWaveStartTime == float.MaxValue && IsSpawned(CurrentWaveState))
			_nextWaveStartTime = _globalPlayTime + NextWaveState.Wave.waveDelay;

		if (NextWaveState == null && AllSpawned() && !spawningEnemies && _pendingSpawns == 0 && ActiveEnemiesCount() == 0)
			NextStage();
	}

	private void StartNextWave()
	{
		WaveState waveState = NextWaveState;
		_nextWaveIndex++;
		_nextWaveStartTime = float.MaxValue;

		waveState.Refresh();
		waveState.isRunning = true;
		waveState.spawningTime = _globalPlayTime;
		waveState.playTimeWhenSpawn = _stageTime;
		waveState.nextSpawnTime = _globalPlayTime;
		for (int i = 0; i < waveState.nextIncludedSpawnTime.Length; i++)
			waveState.nextIncludedSpawnTime[i] = _globalPlayTime;

		if (null != onWaveChanged)
			onWaveChanged(this, new WaveChangedEventArgs(waveState, _stageWaves));
	}

	private void SpawnWaveCreeps(WaveState waveState)
	{
		Wave wave = waveState.Wave;
		while (waveState.spawnedEnemies < wave.count && _globalPlayTime >= waveState.nextSpawnTime)
		{
			SpawnEnemy(wave.enemyType, wave, waveState);
			waveState.spawnedEnemies++;
			waveState.nextSpawnTime += Mathf.Max(wave.spawnTimer, 0.01f);
		}

		for (int i = 0; i < wave.includedWaves.Length; i++)
		{
			Wave included = wave.includedWaves[i];
			while (waveState.spawnedIncludedEnemies[i] < included.count && _globalPlayTime >= waveState.nextIncludedSpawnTime[i])
			{
				SpawnEnemy(included.enemyType, included, waveState);
				waveState.spawnedIncludedEnemies[i]++;
				waveState.nextIncludedSpawnTime[i] += Mathf.Max(included.spawnTimer, 0.01f);
			}
		}

		if (IsSpawned(waveState))
			waveState.isRunning = false;
	}

	/// <summary>
	/// Seconds from a wave's start to its last creep, its included waves' too (a creep every
	/// spawnTimer, the first at the start).
	/// </summary>
	private static float SpawnDuration(Wave wave)
	{
		float duration = Mathf.Max(wave.count - 1, 0) * Mathf.Max(wave.spawnTimer, 0.01f);
		foreach (Wave included in wave.includedWaves)
			duration = Mathf.Max(duration, Mathf.Max(included.count - 1, 0) * Mathf.Max(included.spawnTimer, 0.01f));
		return duration;
	}

	private static bool IsSpawned(WaveState waveState)
	{
		if (null == waveState)
			return true;
		if (waveState.spawnedEnemies < waveState.Wave.count)
			return false;
		for (int i = 0; i < waveState.spawnedIncludedEnemies.Length; i++)
		{
			if (waveState.spawnedIncludedEnemies[i] < waveState.Wave.includedWaves[i].count)
				return false;
		}
		return true;
	}

	private bool AllSpawned()
	{
		foreach (WaveState waveState in _stageWaves)
		{
			if (waveState.isRunning || !IsSpawned(waveState))
				return false;
		}
		return true;
	}

	private int ActiveEnemiesCount()
	{
		int count = 0;
		foreach (BaseEnemyEntity enemy in _enemyPool.BusyObjects)
		{
			if (enemy.isActive && enemy.isAlive)
				count++;
		}
		return count;
	}

	/// <summary>
	/// The next stage, or the win after the last one.
	/// </summary>
	private void NextStage()
	{
		if (_stageIndex + 1 < _stages.Length)
		{
			StartStage(_stageIndex + 1);
			return;
		}

		_isActive = false;
		GameManager.Instance.SetState(GameStates.GameOver, new GameStateEventArgs(GameStates.Win, 0.0f));
		GameManager.Instance.SetState(GameStates.Win, new GameStateEventArgs(GameStates.Win, GameManager.Instance.gameOverDelay));
		GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
	}

	/// <summary>
	/// A creep of the type at the start of the wave's way.
	/// </summary>
	private BaseEnemyEntity SpawnEnemy(string enemyType, Wave wave, WaveState waveState)
	{
		PathSL[] paths = (null != waveState.Way) ? waveState.Way.OrderedPaths : null;
		if (null == paths || paths.Length == 0)
			return null;

		return SpawnEnemy(enemyType, wave, waveState, enemy => ((MoveByPathComponent)enemy.moveComponent).InitPath(paths, 0, null));
	}

	private BaseEnemyEntity SpawnEnemy(string enemyType, Wave wave, WaveState waveState, Action<BaseEnemyEntity> initPath)
	{
		BaseEnemyEntity enemy = _enemyPool.GetFreeObject(e => e.creepType == enemyType, enemyType);
		if (null == enemy)
			return null;

		enemy.waveState = waveState;
		enemy.SpawnAtPosition(Vector3.zero, wave);
		if (enemy.moveComponent is MoveByPathComponent)
			initPath(enemy);
		enemy.Activate();
		// Activate resets the mover; the spawned creep sets off along its path.
		if (null != enemy.moveComponent)
			enemy.moveComponent.isAbleToMove = true;
		return enemy;
	}

	/// <summary>
	/// After delay seconds spawns a creep of the type on currentNode heading for
	/// checkpoints[targetCheckpointIndex] (used by creeps that spawn others).
	/// </summary>
	public void SpawnEnemyWithDelay(string enemyType, Wave wave, Node<MapWaypointEntity>[] checkpoints, int targetCheckpointIndex,
		Node<MapWaypointEntity> currentNode, int spawnTileIndex, WaveState waveState, float delay)
	{
		_pendingSpawns++;
		StartCoroutine(SpawnEnemyCoroutine(enemyType, wave, checkpoints, targetCheckpointIndex, currentNode, waveState, delay));
	}

	private IEnumerator SpawnEnemyCoroutine(string enemyType, Wave wave, Node<MapWaypointEntity>[] checkpoints, int targetCheckpointIndex,
		Node<MapWaypointEntity> currentNode, WaveState waveState, float delay)
	{
		if (delay > 0)
			yield return new WaitForSeconds(delay);

		_pendingSpawns--;
		if (_pendingSpawns <= 0)
		{
			_pendingSpawns = 0;
			spawningEnemies = false;
		}

		if (_isActive)
		{
			SpawnEnemy(enemyType, wave ?? (null != waveState ? waveState.Wave : null), waveState,
				enemy => ((MoveByPathComponent)enemy.moveComponent).InitPath(checkpoints, targetCheckpointIndex, currentNode));
		}
	}

	/// <summary>
	/// Counts a killed creep of the wave; raises onWaveKilled when the whole wave is done.
	/// </summary>
	public void AddCreepKillList(WaveState waveState, BaseEnemyEntity enemy)
	{
		CountCreepDone(waveState, enemy);
	}

	/// <summary>
	/// Counts a creep of the wave that reached the finish.
	/// </summary>
	public void AddCreepReachedFinish(WaveState waveState, BaseEnemyEntity enemy)
	{
		CountCreepDone(waveState, enemy);
	}

	private void CountCreepDone(WaveState waveState, BaseEnemyEntity enemy)
	{
		if (null == waveState)
			return;

		waveState.killedCount++;
		if (waveState.killedCount == waveState.totalCreepsCount && null != onWaveKilled)
			onWaveKilled(this, new WaveChangedEventArgs(waveState, enemy));
	}

	/// <summary>
	/// Whether one more wave may be called early: fewer waves than "wavesLimit" are spawning.
	/// </summary>
	public bool CheckWaveCountLimitaionForNextWaveCall()
	{
		int limit = (int)GlobalPreferences.Instance.GetValue(PreferenceNames.WAVES_LIMIT, "3").ToFloat();
		int running = 0;
		foreach (WaveState waveState in _stageWaves)
		{
			if (waveState.isRunning)
				running++;
		}
		return running < limit;
	}

	/// <summary>
	/// Calls the next wave now (or ends a build stage now). The seconds saved times "nextWaveBonus"
	/// (raised by the player's talents) are given as gold and returned.
	/// </summary>
	public int CallNextWave()
	{
		StageSL stage = CurrentTimerStage;
		float savedTime = 0;

		if (null != stage && stage.type == StageType.Build)
		{
			savedTime = Mathf.Max(stage.time - _stageTime, 0);
			NextStage();
		}
		else if (NextWaveState != null)
		{
			float startTime = _nextWaveStartTime;
			if (startTime == float.MaxValue)
			{
				// The current wave is still spawning: its remaining creeps plus the next delay.
				WaveState current = CurrentWaveState;
				startTime = _globalPlayTime + NextWaveState.Wave.waveDelay;
				if (null != current)
					startTime += Mathf.Max(current.Wave.count - current.spawnedEnemies, 0) * current.Wave.spawnTimer;
			}
			savedTime = Mathf.Max(startTime - _globalPlayTime, 0);
			StartNextWave();
		}
		else
		{
			return 0;
		}

		float bonus = savedTime * GlobalPreferences.Instance.GetValue(PreferenceNames.NEXT_WAVE_BONUS, "1").ToFloat();
		if (null != ProfileManager.Instance && null != ProfileManager.Instance.Profile)
			bonus = BaseTalent.Instance.ModFloatType(bonus, TalentsNameTypes.IncreaseNextWaveBonusMoney);

		int gold = (int)bonus;
		if (gold > 0)
		{
			com.fenbenix.td.affecting.modifiers.Modifier modifier = new com.fenbenix.td.affecting.modifiers.Modifier();
			com.fenbenix.td.affecting.modifiers.ModifierField field = new com.fenbenix.td.affecting.modifiers.ModifierField();
			field.modType = ModifierFieldTypes.Gold;
			field.modValue = gold;
			field.isApplyToDefault = false;
			field.valueType.type = ModifierValueTypes.isRealValue;
			modifier.AddField(field);
			GameManager.Instance.modifierComponent.ApplyModifier(modifier, false);
		}
		return gold;
	}

	/// <summary>
	/// Rebuilds the creeps' routes after a tile became free or taken; lockedNodes also works out
	/// again which tiles may not be built on.
	/// </summary>
	public void UpdatePaths(bool lockedNodes)
	{
		if (null == MapManager.Instance || null == MapManager.Instance.PathManager)
			return;

		if (lockedNodes)
			MapManager.Instance.PathManager.UpdateLockedNodes();
		MapManager.Instance.PathManager.UpdateAllPaths();
	}

	/// <summary>
	/// Casts the spell on every creep on the field (the console's kill-all).
	/// </summary>
	public void AffectAllWithMagic(Cards magicType)
	{
		KillAllInProgress = true;
		foreach (BaseEnemyEntity enemy in new List<BaseEnemyEntity>(_enemyPool.BusyObjects))
		{
			if (!enemy.isActive || !enemy.isAlive)
				continue;

			BaseMagicEntity magic = MapManager.Instance.MagicPool.GetFreeObject(m => m.magicType == magicType, magicType);
			if (null != magic)
				magic.ApplyAtGameEntity(enemy);
		}
		KillAllInProgress = false;
	}
}
