using UnityEngine;
using System;

[Serializable]
public class UVScroller : MonoBehaviour {
	
	public float scrollSpeed = 0.1f;

	public virtual void Update () {
		
		// Do depth buffer magic
		if(renderer.material.shader.isSupported && null != Camera.main) {
			// note: since we are a Pro script, this should work, but we add a check anyways
			Camera.main.depthTextureMode |= DepthTextureMode.Depth;
		}
		
		var offset = Time.time * scrollSpeed;
		// Same V offset on both maps keeps the bump map aligned with the main texture.
		renderer.material.SetTextureOffset ("_BumpMap", new Vector2(0, offset));
		renderer.material.SetTextureOffset ("_MainTex", new Vector2(0, offset));
	}
	
	public virtual void Main () {
	}
}
