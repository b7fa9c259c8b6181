/*
 * Turns a press-and-drag on this object into a direction key: drag deltas add up after a press,
 * and once they pass a distance threshold the first listed sector containing the drag sets
 * KEY_DIRECT and raises DragCompleted. It disarms until the next press or release.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DragDirect : MonoBehaviour {

	public float activeRange;
	public string KEY_DIRECT;
	
	public List <DragDirectArray> dragDirectArray = new List<DragDirectArray>();

	private Vector2 _currentDelta;

	private Vector2 _lastFrameMousePosition;
	
	private bool _active;

	public event System.EventHandler DragCompleted;
	
	void Awake()
	{
		UIEventListener listener = UIEventListener.Get(gameObject);
		listener.onPress += OnCardPress;
		listener.onDrag += OnCardDrag;

	}
	
	
	/// <summary>
	/// isPressed is not checked, so both press and release clear the key, re-arm, and zero the
	/// accumulated drag.
	/// </summary>
	public void OnCardPress(GameObject go, bool isPressed)
	{
	
		KEY_DIRECT= null;
		_active=true;
		_currentDelta=new Vector2(0,0);
		
	}
	
	
	public void OnCardDrag(GameObject go, Vector2 delta)
	{
		if (_active)
		{
			_currentDelta -= delta;
			
			// activeRange is compared with the squared length, so it is a squared distance: 100
			// means 10 units of drag.
			if (_currentDelta.sqrMagnitude>activeRange)
			{
				if (dragDirectArray.Count>0)
				{
					foreach (DragDirectArray dir in dragDirectArray)
					{
						Vector2 vectorDrag = new Vector2(_currentDelta.x,-1f*_currentDelta.y);
						// The Vector3 direct converts to a Vector2, dropping z. The sector is
						// angleAction wide and centred on direct, so 90 accepts drags within 45
						// degrees either side.
						float ang = Vector2.Angle(dir.direct, vectorDrag);
						if (ang<dir.angleAction/2)
						{
							_active=false;
							KEY_DIRECT=dir.directKey;
							if( DragCompleted!=null ) DragCompleted( this, EventArgs.Empty );
						}
					}
				}
			}
		}
		
	}

	[Serializable]
	public class DragDirectArray {
		public string directKey;
		public Vector3 direct;
		public float angleAction;
	}
}
