/*
 * Tweens this object in local space over time seconds, either upSize above _startPosition or back
 * onto it, whenever SetActiveUP is assigned. Reading SetActiveUP returns the last value assigned.
 */
using UnityEngine;

public class PushUpDeck : MonoBehaviour {
	public float upSize=0.05F;
	public float time=1f;
	public Vector3 _startPosition;
	private bool _activeUP;

	void Awake () {
	}
	public bool SetActiveUP 
	{ 
		get{return _activeUP;}	
		set
		{ 
			
			_activeUP = value;
			
			if (_activeUP)
			{
				iTween.MoveTo(gameObject,iTween.Hash("position",new Vector3(_startPosition.x,_startPosition.y+upSize,_startPosition.z),"time",time,"islocal",true));
				return;
			}
			else
			{
				iTween.MoveTo(gameObject,iTween.Hash("position",new Vector3(_startPosition.x,_startPosition.y,_startPosition.z),"time",time,"islocal",true));
				return;
			}
		}
	}
}
