using UnityEngine;

namespace com.fenbenix.td.utils.touch
{
	/// <summary>
	/// One finger (or the mouse) on the screen, as handed to an ITouchable: which finger it is,
	/// where it is, and how far it moved since the last frame.
	/// </summary>
	public class Finger
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
	}
}
