using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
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
	private ReusableObjectPool<BaseEnchantEntity> _enchantPool;
	private Card _selectedCard;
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
		_enchantPool = new ReusableObjectPool<BaseEnchantEntity>(new DefaultCreator<BaseEnchantEntity>(arg => CreateEnchant((Cards)arg)), null);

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

	private BaseEnchantEntity CreateEnchant(Cards type)
	{
		GameObject prefab = ResourceManager.Instance.LoadUnityResource("Prefabs/Entities/Enchants/" + type, typeof(GameObject)) as GameObject;
		if (null == prefab)
			return null;

		BaseEnchantEntity enchant = ((GameObject)Instantiate(prefab)).GetComponent<BaseEnchantEntity>();
		if (null == enchant)
			return null;
		enchant.enchantType = type;
		enchant.WarmUp();
		return enchant;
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
	/// SpawnAtTile, BuiltTower raised (the tower counts on the field), then its price taken from
	/// the player's: the tower's Gold (a negative value), raised as its deck card shows it by
	/// "upkeep1Percent" or "upkeep2Percent" once "upkeep1Count" or "upkeep2Count" towers of the
	/// card stand. Null when the tile is taken or the tower was not placed.
	/// </summary>
	public BaseTowerEntity PlaceTower(Card card, FieldTileEntity tile)
	{
		if (null == card || null == tile || tile.occupied)
			return null;

		BaseTowerEntity tower = _towerPool.GetFreeObject(t => t.towerType == card.Key, card.Key);
		if (null == tower)
			return null;
		int upkeepLevel = GetUpkeepLevel(card.Key);
		tower.CardItem = card;
		if (null == tower.SpawnAtTile(tile, false))
		{
			_towerPool.ReleaseObject(tower);
			return null;
		}

		Modifier price = tower.modifierComponent.currentModifier.DeepCopy();
		string tier = upkeepLevel >= GlobalPreferences.Instance.GetValue("upkeep2Count").ToInt() ? "upkeep2Percent" : upkeepLevel >= GlobalPreferences.Instance.GetValue("upkeep1Count").ToInt() ? "upkeep1Percent" : null;
		if (null != tier && price.HasModifierField(ModifierFieldTypes.Gold))
		{
			ModifierField gold = price.GetFieldByType(ModifierFieldTypes.Gold);
			float basePrice = Mathf.Abs(gold.modValue);
			gold.modValue = -Mathf.CeilToInt(basePrice + basePrice * GlobalPreferences.Instance.GetValue(tier).ToFloat() * 0.01f);
		}
		if (null != GameManager.Instance.SessionState)
			GameManager.Instance.SessionState.BuildTower(card.Key.ToString());
		GameManager.Instance.SetPlayState(GamePlayStates.BuiltTower, new EntitySelectedEventArgs(card.Key, tower));
		GameManager.Instance.modifierComponent.ApplyModifier(price, false);
		return tower;
	}

	/// <summary>
	/// Uses the deck's chosen card on the tile or creep the player clicks or drops it on (the
	/// command that does it is not in the first commit), by the play state the choice set:
	/// BuildingTower builds the tower on a build tile (PlaceTower); ApplyingMagic casts the spell
	/// at the target, takes its price and raises ApplyMagic; ApplyingEnchant puts the enchant on
	/// the shooter of the tower standing on the tile, takes its price and raises ApplyEnchant.
	/// Null when nothing was used.
	/// </summary>
	public GameEntity UseSelectedCard(GameEntity target)
	{
		Card card = _selectedCard;
		if (null == card || null == target)
			return null;

		GamePlayStates state = GameManager.Instance.currentPlayState;
		if (state == GamePlayStates.BuildingTower)
			return PlaceTower(card, target as FieldTileEntity);

		if (state == GamePlayStates.ApplyingMagic)
		{
			BaseMagicEntity magic = _magicPool.GetFreeObject(m => m.magicType == card.Key, card.Key);
			if (null == magic)
				return null;
			if (!TakePrice(magic))
			{
				_magicPool.ReleaseObject(magic);
				return null;
			}
			magic.CardItem = card;
			magic.ApplyAtGameEntity(target);
			GameManager.Instance.SetPlayState(GamePlayStates.ApplyMagic, new EntitySelectedEventArgs(card.Key, magic));
			return magic;
		}

		BaseTowerEntity tower = target is MapWaypointEntity ? ((MapWaypointEntity)target).occupiedBy as BaseTowerEntity : null;
		if (state == GamePlayStates.ApplyingEnchant && null != tower)
		{
			BaseEnchantEntity enchant = _enchantPool.GetFreeObject(en => en.enchantType == card.Key, card.Key);
			if (null == enchant)
				return null;
			if (!enchant.ApplyEnchant(tower.shooter))
			{
				_enchantPool.ReleaseObject(enchant);
				return null;
			}
			TakePrice(enchant);
			tower.PlaceEnchant(enchant);
			GameManager.Instance.SetPlayState(GamePlayStates.ApplyEnchant, new EntitySelectedEventArgs(card.Key, tower));
			return enchant;
		}
		return null;
	}

	/// <summary>
	/// The entity's price (its Gold, a negative value) taken from the player's; false when the
	/// player's gold does not cover it.
	/// </summary>
	private static bool TakePrice(GameEntity entity)
	{
		Modifier price = entity.modifierComponent.currentModifier.DeepCopyExcludeAllExceptOne(ModifierFieldTypes.Gold);
		// The + operator counts a result clamped at 0 gold as applied, so the gold is compared first.
		if (price.HasModifierField(ModifierFieldTypes.Gold) && GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue < Mathf.Abs(price.GetFieldByType(ModifierFieldTypes.Gold).modValue))
			return false;
		return GameManager.Instance.modifierComponent.ApplyModifier(price, false);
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
		// The deck's choice (the card in the event) waits for a tile until the play state goes
		// back to None.
		if ((GamePlayStates)state == GamePlayStates.BuildingTower || (GamePlayStates)state == GamePlayStates.ApplyingMagic || (GamePlayStates)state == GamePlayStates.ApplyingEnchant)
			_selectedCard = null != args ? args.selectedItem : null;
		else if ((GamePlayStates)state == GamePlayStates.None)
			_selectedCard = null;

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
