/*
 * Holds a tower's placement flag, type name, placed position and ready-to-fire flag as plain
 * get/set properties. None of the setters validate or link the values, so callers must keep them
 * consistent, for example setting placedPosition along with placed.
 */
using com.fenbenix.td.map;

namespace com.fenbenix.td.entities.towers
{
	public class Tower
	{
		#region Variables

		#region Protected and Private Variables

		private bool _placed;
		private string _towerType;
		private UnityEngine.Vector3 _placedPosition;
		private bool _readyToFire;
		private UnityEngine.Vector3 _targetVector;
		#endregion

		#endregion

		#region Getters/Setters

		public bool placed
		{
			get { return _placed; }
			set { _placed = value; }
		}

		public string towerType
		{
			get { return _towerType; }
			set { _towerType = value; }
		}

		public UnityEngine.Vector3 placedPosition
		{
			get { return _placedPosition; }
			set { _placedPosition = value; }
		}

		public bool readyToFire
		{
			get { return _readyToFire; }
			set { _readyToFire = value; }
		}
		#endregion
	}
}
