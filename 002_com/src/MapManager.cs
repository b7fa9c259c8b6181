using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.utils.xml;

/// <summary>
/// The level's map at play time: the map data, the route graph over the scene's tiles, the
/// towers placed on the field and the pools of towers and spells built from the deck.
/// </summary>
public class MapManager : BaseMediator
{
	/// <summary>
	/// Tiles closer than this are neighbours in the route graph.
	/// </summary>
	public float neighbourDistance = 80f;

	private static MapManager s_Instance;

	private Map<MapWaypointEntity> _map;
	private GraphPathFinder2<MapWaypointEntity> _pathManager;
	private List<BaseTowerEntity> _placedTowers = new List<BaseTowerEntity>();
	private ReusableObjectPool<BaseTowerEntity> _towerPool;
	private ReusableObjectPool<BaseMagicEntity> _magicPool;
	private BaseTowerEntity _selectedTower;

	public static MapManager Instance
	{
		get { return s_Instance; }
	}

	public Map<MapWaypointEntity> map
	{
		get { return _map; }
	}

	public GraphPathFinder2<MapWaypointEntity> PathManager
	{
		get { return _pathManager; }
	}

	public List<BaseTowerEntity> placedTowers
	{
		get { return _placedTowers; }
	}

	/// <summary>
	/// The argument of GetFreeObject is the tower's card (Cards).
	/// </summary>
	public ReusableObjectPool<BaseTowerEntity> TowerPool
	{
		get { return _towerPool; }
	}

	/// <summary>
	/// The argument of GetFreeObject is the spell's card (Cards).
	/// </summary>
	public ReusableObjectPool<BaseMagicEntity> MagicPool
	{
		get { return _magicPool; }
	}

	public override void Awake()
	{
		base.Awake();
		s_Instance = this;

		_towerPool = new ReusableObjectPool<BaseTowerEntity>(new DefaultCreator<BaseTowerEntity>(arg => CreateTower((Cards)arg)), null);
		_magicPool = new ReusableObjectPool<BaseMagicEntity>(new DefaultCreator<BaseMagicEntity>(arg => CreateMagic((Cards)arg)), null);

		// GameManager comes with the HUD scene, loaded before the level's: the map is read at
		// Initializing before the level scene's other managers (NotificationManager) read it.
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged += GameStateHasChanged;
			GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
		}
	}


	public void OnDestroy()
	{
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
			GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
		}
		if (s_Instance == this)
			s_Instance = null;
	}

	private BaseTowerEntity CreateTower(Cards type)
	{
		GameObject prefab = Library.instance.GetTowerByName(type.ToString());
		if (null == prefab)
			return null;

		BaseTowerEntity tower = ((GameObject)Instantiate(prefab)).GetComponent<BaseTowerEntity>();
		if (null == tower)
			return null;
		tower.towerType = type;
		tower.WarmUp();
		return tower;
	}

	private BaseMagicEntity CreateMagic(Cards type)
	{
		GameObject prefab = Library.instance.GetMagicByName(type.ToString());
		if (null == prefab)
			return null;

		BaseMagicEntity magic = ((GameObject)Instantiate(prefab)).GetComponent<BaseMagicEntity>();
		if (null == magic)
			return null;
		magic.magicType = type;
		magic.WarmUp();
		return magic;
	}

	/// <summary>
	/// How many towers of this card stand on the field; from "upkeep1Count" and "upkeep2Count" on
	/// the card costs more.
	/// </summary>
	public int GetUpkeepLevel(Cards type)
	{
		int count = 0;
		foreach (BaseTowerEntity tower in _placedTowers)
		{
			if (tower.towerType == type)
				count++;
		}
		return count;
	}

	/// <summary>
	/// Builds the card's tower on the tile, as the deck's drop on a build tile does (the command
	/// that does it is not in the first commit): a tower of the card from the pool, placed by
	/// SpawnAtTile, its price (the tower's Gold, a negative value) taken from the player's, and
	/// BuiltTower raised. Null when the tile is taken or the tower was not placed.
	/// </summary>
	public BaseTowerEntity PlaceTower(Card card, FieldTileEntity tile)
	{
		if (null == card || null == tile || tile.occupied)
			return null;

		BaseTowerEntity tower = _towerPool.GetFreeObject(t => t.towerType == card.Key, card.Key);
		if (null == tower)
			return null;
		tower.CardItem = card;
		if (null == tower.SpawnAtTile(tile, false))
		{
			_towerPool.ReleaseObject(tower);
			return null;
		}

		GameManager.Instance.modifierComponent.ApplyModifier(tower.modifierComponent.currentModifier.DeepCopy(), false);
		if (null != GameManager.Instance.SessionState)
			GameManager.Instance.SessionState.BuildTower(card.Key.ToString());
		GameManager.Instance.SetPlayState(GamePlayStates.BuiltTower, new EntitySelectedEventArgs(card.Key, tower));
		return tower;
	}

	/// <summary>
	/// The player's click on the field, as its touch handler does (not in the first commit): a
	/// tower shows its range and SwitchToTowerMenu hands it to the HUD's tower menu; no tower (null)
	/// hides the last one's range and SwitchToTowerMenu without a tower closes the menu.
	/// </summary>
	public void SelectTower(BaseTowerEntity tower)
	{
		if (null != _selectedTower && _selectedTower != tower)
			_selectedTower.ShowArea(false);
		_selectedTower = tower;
		if (null != tower)
		{
			tower.ShowArea(true);
			GameManager.Instance.SetPlayState(GamePlayStates.SwitchToTowerMenu, new EntitySelectedEventArgs(tower.towerType, tower));
		}
		else
			GameManager.Instance.SetPlayState(GamePlayStates.SwitchToTowerMenu, EventArgs.Empty);
	}

	private void GameStateHasChanged(object state, EventArgs e)
	{
		if ((GameStates)state == GameStates.Initializing)
			InitMap();
	}

	private void GamePlayStateHasChanged(object state, EventArgs e)
	{
		EntitySelectedEventArgs args = e as EntitySelectedEventArgs;
		BaseTowerEntity tower = null != args ? args.selectedEntity as BaseTowerEntity : null;
		if (null == tower)
			return;

		if ((GamePlayStates)state == GamePlayStates.BuiltTower && !_placedTowers.Contains(tower))
			_placedTowers.Add(tower);
		else if ((GamePlayStates)state == GamePlayStates.SellTower && _placedTowers.Remove(tower))
		{
			// The tower menu's sale: the tower leaves its tile and refunds its sale price.
			tower.RemoveTower(false);
			if (null != GameManager.Instance.SessionState)
				GameManager.Instance.SessionState.SellTower(tower.towerType.ToString());
		}
	}

	/// <summary>
	/// Reads the current level's map, gives the scene's tiles the types the map sets, finds the
	/// prime tile and builds the route graph over the tiles.
	/// </summary>
	private void InitMap()
	{
		_placedTowers.Clear();

		LevelSL levelSL = (null != LevelManager.Instance && null != LevelManager.Instance.CurrentLevel) ? LevelManager.Instance.CurrentLevel.LevelSL : null;
		if (null == levelSL)
			return;

		_map = levelSL.map;
		if (null == _map && !string.IsNullOrEmpty(levelSL.mapFile))
			_map = XMLMapLoader.LoadMapFile(levelSL.mapFile, true, true, levelSL.grindMap);
		if (null == _map)
			_map = new Map<MapWaypointEntity>();

		_map.waypoints.Clear();
		_map.primeTile = null;
		foreach (MapWaypointEntity waypoint in FindObjectsOfType(typeof(MapWaypointEntity)))
		{
			TileSL tile = _map.GetTileSLForTile(waypoint.name);
			if (null != tile && tile.tileType != TileTypes.Unknown)
				waypoint.tileType = tile.tileType;

			waypoint.occupied = false;
			waypoint.occupiedBy = null;
			_map.waypoints.Add(waypoint);

			if (waypoint.tileType == TileTypes.Prime && waypoint is FieldTileEntity)
				_map.primeTile = (FieldTileEntity)waypoint;
		}

		Graph<MapWaypointEntity> graph = new Graph<MapWaypointEntity>();
		foreach (MapWaypointEntity waypoint in _map.waypoints)
			graph.AddNode(waypoint);
		graph.GenerateEdges(neighbourDistance);

		_pathManager = new GraphPathFinder2<MapWaypointEntity>(graph.Nodes);
	}
}
