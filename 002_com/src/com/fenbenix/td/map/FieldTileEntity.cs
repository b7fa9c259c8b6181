using System;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// A map tile a tower can stand on. One booster tower at a time boosts it: the booster's
	/// modifier goes to the tower built here, and onBoostEvent tells the other boosters in range
	/// when the tile is boosted or freed.
	/// </summary>
	public class FieldTileEntity : MapWaypointEntity
	{
		private Modifier _boosterModifier;
		private BaseTowerEntity _boosterOwner;

		/// <summary>
		/// e is a BoostedEventArgs; sender is the tile.
		/// </summary>
		public event EventHandler onBoostEvent;

		/// <summary>
		/// The modifier of the booster tower boosting this tile, or null.
		/// </summary>
		public Modifier BoosterModifier
		{
			get { return _boosterModifier; }
		}

		/// <summary>
		/// A click on the tile selects the tower standing on it; on a free tile it deselects.
		/// </summary>
		public void OnClick()
		{
			if (null != MapManager.Instance)
				MapManager.Instance.SelectTower(occupiedBy as BaseTowerEntity);
		}

		/// <summary>
		/// Does nothing while another tower boosts the tile.
		/// </summary>
		public void BoostBy(BaseTowerEntity booster, Modifier modifier)
		{
			if (null != _boosterOwner || null == modifier)
				return;

			_boosterOwner = booster;
			_boosterModifier = modifier;

			BaseTowerEntity tower = occupiedBy as BaseTowerEntity;
			if (null != tower)
				tower.ApplyGameEntityModifier(_boosterModifier, false);

			if (null != onBoostEvent)
				onBoostEvent(this, new BoostedEventArgs(true, _boosterOwner));
		}

		/// <summary>
		/// Takes the boost away if this booster gave it; the event lets another booster in range
		/// take the tile.
		/// </summary>
		public void UnboostBy(BaseTowerEntity booster)
		{
			if (null == _boosterOwner || _boosterOwner != booster)
				return;

			BaseTowerEntity tower = occupiedBy as BaseTowerEntity;
			if (null != tower)
				tower.UnapplyGameEntityModifier(_boosterModifier);

			_boosterOwner = null;
			_boosterModifier = null;

			if (null != onBoostEvent)
				onBoostEvent(this, new BoostedEventArgs(false, booster));
		}
	}
}
