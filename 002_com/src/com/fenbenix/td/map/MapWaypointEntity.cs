using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// A map tile as a way point of the creeps' route graph: its tile type, the index of the path
	/// it belongs to, and the entity (a tower) that occupies it.
	/// </summary>
	public class MapWaypointEntity : GameEntity, IWaypoint
	{
		public TileTypes _tileType = TileTypes.Unknown;
		public int _pathIndex;

		private bool _occupied;
		private IGameEntity _occupiedBy;

		public TileTypes tileType
		{
			get { return _tileType; }
			set { _tileType = value; }
		}

		public int pathIndex
		{
			get { return _pathIndex; }
			set { _pathIndex = value; }
		}

		public bool occupied
		{
			get { return _occupied; }
			set { _occupied = value; }
		}

		public IGameEntity occupiedBy
		{
			get { return _occupiedBy; }
			set { _occupiedBy = value; }
		}

		/// <summary>
		/// NGUI's click on the tile: the deck's chosen card is used here; with none chosen, a build
		/// tile's click selects the tower standing on it, or on a free tile deselects. A chosen card
		/// not used (a taken tile, too little gold) waits for a tile or creep it can be used on.
		/// </summary>
		void OnClick()
		{
			if (null == MapManager.Instance || null != MapManager.Instance.UseSelectedCard(this) || !(this is FieldTileEntity))
				return;
			GamePlayStates state = GameManager.Instance.currentPlayState;
			if (state == GamePlayStates.BuildingTower || state == GamePlayStates.ApplyingMagic || state == GamePlayStates.ApplyingEnchant)
				return;
			MapManager.Instance.SelectTower(occupiedBy as BaseTowerEntity);
		}

		/// <summary>
		/// NGUI's drop of a dragged deck card on the tile: the card, chosen as its drag began, is
		/// used here.
		/// </summary>
		void OnDrop(UnityEngine.GameObject dragged)
		{
			OnClick();
		}
	}
}
