/*
 * Rebuilds a ribbon mesh behind the object every LateUpdate from sections kept newest first:
 * Unshift adds at the front, Pop drops expired ones from the back, and a new section is added only
 * after enough movement; the mesh is then regenerated in local space.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(MeshFilter))]
[Serializable]
public class TronTrail : MonoBehaviour {
	
	public float height = 2f;
	public float time = 2f;
	public bool alwaysUp = false;
	public float minDistance = 0.1f;
	public Color startColor = Color.white;
	public Color endColor = new Color(1,1,1,0.0f);
	UnityScript.Lang.Array sections = new UnityScript.Lang.Array();
	
	public virtual void LateUpdate () {
		Vector3 position = transform.position;
		float now = Time.time;
		
		// The oldest section is last, so popping stops at the first one younger than time seconds.
		while (sections.length > 0 && now > (((sections[sections.length-1] as TronTrailSection)).time + time))
			sections.Pop();			
		
		// Overwrites any configured minDistance each frame: 0.8 until two sections exist, then
		// 0.1.
		if (sections.length < 2)			
			minDistance = 0.8f;
		else
			minDistance = 0.1f;
		
		// Squared distances avoid a square root; with 0.1, the object must move over 0.1 units
		// from the newest point.
		if (sections.length == 0 || (((sections[0] as TronTrailSection)).point - position).sqrMagnitude > minDistance * minDistance)
		{						
			TronTrailSection section = new TronTrailSection();
			section.point = position;
			
			if (alwaysUp)
			{
				section.upDir = Vector3.up;
			} else
			{
				section.upDir = transform.TransformDirection(Vector3.up);
			}
			
			section.time = now;			
			sections.Unshift(section);
		}
		
		Mesh mesh = ((MeshFilter)GetComponent(typeof(MeshFilter))).mesh;
		mesh.Clear();
		
		if (sections.length < 2)
			return;
		
		Vector3[] vertices = new Vector3[sections.length*2];
		Color[] colors = new Color[sections.length*2];
		Vector2[] uvs = new Vector2[sections.length*2];
		
		object o = sections[0];
		if(!(o is TronTrailSection)) o = Boo.Lang.Runtime.RuntimeServices.Coerce(o, typeof(TronTrailSection));
		TronTrailSection lastSection = (TronTrailSection) o;
		
		object o2 = sections[0];
		if(!(o2 is TronTrailSection)) o2 = Boo.Lang.Runtime.RuntimeServices.Coerce(o2, typeof(TronTrailSection));
		TronTrailSection section2 = (TronTrailSection) o2;
					
		Matrix4x4 localSpaceMatrix = transform.worldToLocalMatrix;
		
		for (int i=0;i<sections.length;i++)
		{
			lastSection = section2;
			
			object o3 = sections[i];
			if(!(o3 is TronTrailSection)) o3 = Boo.Lang.Runtime.RuntimeServices.Coerce(o3, typeof(TronTrailSection));
			section2 = (TronTrailSection) o3;
			
			float lerp = 0;
			if (i != 0)
			{
				// Section 0 keeps lerp 0 (full startColor); a section 1 s old with time 2 gets
				// 0.5.
				lerp = Mathf.Clamp01((Time.time-section2.time) / (time));
			}
			
			Vector3 sectionUp = section2.upDir;
			
			// Two vertices per section, base and top raised by height, converted to local space.
			vertices[i*2+0] = localSpaceMatrix.MultiplyPoint(section2.point);
			vertices[i*2+1] = localSpaceMatrix.MultiplyPoint(section2.point + sectionUp * height);
			
			uvs[i*2+0] = new Vector2(lerp,0);
			uvs[i*2+1] = new Vector2(lerp,1);
			
			Color color = Color.Lerp(startColor, endColor, lerp);
			colors[i*2+0]= color;
			colors[i*2+1]= color;
		}
		
		int[] triangles = new int[(sections.length-1)*2*3];
		// Consecutive sections form a quad of two triangles; with 3 sections the quads use
		// vertices 0-3 and 2-5.
		for (int i=0;i<triangles.Length / 6;i++) {
			triangles[i*6+0] = i*2;
			triangles[i*6+1] = i*2+1;
			triangles[i*6+2] = i*2+2;
			
			triangles[i*6+3] = i*2+2;
			triangles[i*6+4] = i*2+1;
			triangles[i*6+5] = i*2+3;
		}
		
		mesh.vertices = vertices;
		mesh.colors = colors;
		mesh.uv = uvs;
		mesh.triangles = triangles;
	}
	
	public virtual void Main () {
	}
}
