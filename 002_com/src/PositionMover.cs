/*
 * Moves its object to a configured position and back. Awake stores the starting position in local
 * or world space, depending on moveType. Move then goes to `to` directly or to start plus `to`,
 * and MoveBack restores the stored start. Changing moveType after Awake mixes coordinate spaces.
 */
using UnityEngine;

public class PositionMover : MonoBehaviour 
{
	[System.Serializable]
	public enum MoveTypes
	{
		Local,
		LocalOffset,
		Global,
		GlobalOffset
	}

	/// <summary>
	/// Local or world position captured in Awake; MoveBack and the offset modes depend on it.
	/// </summary>
	private Vector3 _defaut;
 
	public Vector3 to;
	public MoveTypes moveType;
	
	void Awake () 
	{
		if(moveType == MoveTypes.Local || moveType == MoveTypes.LocalOffset)
		{
			_defaut = transform.localPosition;
		}
		else
		{
			_defaut = transform.position;
		}
	}
	
	public void Move ()
	{
		switch(moveType)
		{
			case MoveTypes.Local:
				transform.localPosition = to;
			break;
			
			case MoveTypes.LocalOffset:
				transform.localPosition = _defaut + to;
			break;
			
			case MoveTypes.Global:
				transform.position = to;
			break;
			
			case MoveTypes.GlobalOffset:
				transform.position = _defaut + to;
			break;
		}
	}
	
	public void MoveBack ()
	{
		if(moveType == MoveTypes.Local || moveType == MoveTypes.LocalOffset)
		{
			transform.localPosition = _defaut;
		}
		else
		{
			transform.position = _defaut;
		}
	}
	
}
