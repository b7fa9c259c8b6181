/*
 * Mutes the object's AudioSource while it is off-screen and restores its starting volume when it
 * becomes visible.
 */
using UnityEngine;

public class SoundSourceMonitor : MonoBehaviour
{
	private float localSoundVolume ;
	
	void Start()
	{
		// OnBecameVisible and OnBecameInvisible fire only for objects with a renderer, so one is
		// added here.
		gameObject.AddComponent<MeshRenderer>();
		
		if (gameObject.audio != null)
		{
			localSoundVolume = gameObject.audio.volume;
			gameObject.audio.volume = 0;
		}
	}
	
	void OnBecameVisible()
	{
		if (gameObject.audio != null)
		{
			gameObject.audio.volume = localSoundVolume;
		}
	}
	
	void OnBecameInvisible()
	{
		if (gameObject.audio != null)
		{
			gameObject.audio.volume = 0;
		}
	}
}
