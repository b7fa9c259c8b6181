/*
 * Plays the sound event named by EventKey once, delay seconds after Start, at relativeVolume,
 * through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class AudioLibraryStarter : MonoBehaviour
{
	public string EventKey;
	public float delay;
	public float relativeVolume = 1.0f;
	// Use this for initialization
	void Start () {
		StartCoroutine("TimerDelayStart");
	}
	
	IEnumerator TimerDelayStart()
	{
		yield return new WaitForSeconds(delay);
		
		AudioManager.Instance.PlayEvent(new GameEntitySFXSL(EventKey, false, 0, relativeVolume), null );
	}
	
}
