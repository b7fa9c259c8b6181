/*
 * Serializable per-level pairing of a music theme and an ambient clip, each with a relative
 * volume.
 */
using System;
using UnityEngine;

[Serializable()]
public class GameMusicLib
{
	public string 			levelKey;
	public AudioClip 		musicTheme;
	public AudioClip 		ambient;
	
	public float 			relativeVolumeMusic  = 1f;
	public float 			relativeVolumeAmbient = 0.5f;
}
