/*
 * One trail sample: world position, up direction and creation time.
 */
using UnityEngine;
using System;

[Serializable]
public class TronTrailSection {
	
	public Vector3 point;
	public Vector3 upDir;
	public float time;
	
}
