using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[System.Serializable]
public class Bob : MonoBehaviour {

	public bool _add;
	public bool combine;	
	public bool reset;
	public GameObject goMat;
	
	public List<Transform> transforms;
	
	private List<GameObject> gameObjects;
	private Material partMat;
	private Mesh mesh;
	private Mesh newMesh;
	private SkinnedMeshRenderer _renderer;
	private List<int> triangles;
	private List<Vector3> vertices;
	private List<Vector2> uv;
	private List<BoneWeight> weights;
	private List<Transform> bones;
	private List<Matrix4x4> bindposes;
	private List<Mesh> meshes;
	private GameObject trash;
	
	public virtual void Start () {
		gameObjects = new List<GameObject>();
		
		if(this.GetComponent<SkinnedMeshRenderer>() == null) this.gameObject.AddComponent<SkinnedMeshRenderer>();
		_renderer = this.GetComponent<SkinnedMeshRenderer>();
		
		bones = new List<Transform>();
		mesh = new Mesh();
		 _renderer.material = partMat;
		 _renderer.sharedMesh = mesh;
		
		newMesh = new Mesh();
		
		meshes = new List<Mesh>();
	}
	
	public virtual void AddGameObject () {
		if(goMat != null && goMat.GetComponent<Renderer>() != null)
		{
			partMat = goMat.renderer.sharedMaterial;
		} else {
			Debug.LogError("Please drag a gameObject that contains the desired material.");
			return;
		}
		
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		
		if(meshFilters.Length > 0)
		{
			trash = new GameObject("Trash");
			trash.transform.parent = transform;
			
			foreach(MeshFilter meshFilter in meshFilters)
			{
				meshes.Add(meshFilter.sharedMesh);
				transforms.Add(meshFilter.transform);				
				
				// One empty object per part becomes that part's bone; gameObjects and meshes stay in
				// step because CombineMeshes indexes both with one counter; transforms holds the parts
				// added since the last combine.
				GameObject go = new GameObject(meshFilter.gameObject.name);
				gameObjects.Add(go);
				
				// Parts are parked, deactivated, under Trash so only the combined mesh shows;
				// CombineMeshes destroys Trash.
				meshFilter.transform.parent = trash.transform;
				meshFilter.gameObject.active = false;
			}
		}
	}
	
	public virtual void CombineMeshes () {
		if(meshes.Count < 1) 
		{
			Debug.LogError("Please add some gameObjects before trying to combine them.");
			return;
		}
		
		// get the meshes
		Mesh[] sourceMs = null;
		sourceMs = meshes.ToArray();
		
		
		// prep the lists
		triangles = new List<int>();
		vertices = new List<Vector3>();
		uv = new List<Vector2>();
		weights = new List<BoneWeight>();
		bindposes = new List<Matrix4x4>();
		
		// counts for the while loops
		var numVertices = 0;
		var totalVertices = 0;
		var bw = new BoneWeight[numVertices];
		
		// clear and reinitialize the combined mesh
		newMesh = new Mesh();
		
		// total the vertex count
		var vOffset = 0;
		var k = 0;
		var arrayOfBones = new Transform[gameObjects.Count];
		var gameObjectBindPoses = new Matrix4x4[gameObjects.Count];
		// The parts of earlier combines keep their bone's pose and bind pose; transforms holds the parts added since.
		var combined = gameObjects.Count - transforms.Count;
		
		foreach(Mesh m in sourceMs)
		{
			var i = 0;
			var verts = m.vertices;
			while (i < verts.Length) 
			{
				vertices.Add(verts[i]);
				i++;
			}
			
			// limit vertices = 60000
			if(vertices.Count > 60000) 
			{
				Debug.LogError("Please supply less meshes, you have exceeded the verices per mesh limit");
				return;
			}
			
			// add the uvs
			var j=0;
			var uvs = m.uv;
			while (j < uvs.Length) 
			{
				uv.Add(uvs[j]);
				j++;
			}
			
			// add triangles with offset
			var l=0;
			var traingles = m.triangles;
			while (l < traingles.Length) 
			{
				// Shift indices past the vertices of earlier meshes: if the first mesh had 24
				// vertices, index 0 of the second becomes 24.
				triangles.Add(traingles[l]+vOffset);
				l++;
			}
			
			// total the vertices in sourceT.mesh
			numVertices = m.vertices.Length;
			totalVertices=0;
			bw = new BoneWeight[numVertices];
		
			// add the bone weight to the bw array
			totalVertices = 0;
			while (totalVertices < numVertices) 
			{
				// Every vertex of part k follows bone k alone, with full weight.
				bw[totalVertices].boneIndex0 = k;
				bw[totalVertices].weight0 = 1.0f;
				weights.Add(bw[totalVertices]);
				totalVertices++;
			}
			
			// apply the first of the mesh
			newMesh.vertices = vertices.ToArray();
			newMesh.uv = uv.ToArray();
			
			// skip over the vertices just added
			vOffset = vertices.Count;
			
			// get the relative bind pose
			arrayOfBones[k] = gameObjects[k].transform;
			if (k < combined) { gameObjectBindPoses[k] = mesh.bindposes[k]; k++; continue; }
			arrayOfBones[k].parent = transform;
			arrayOfBones[k].localRotation = Quaternion.identity;
			arrayOfBones[k].localPosition = Vector3.zero;
			// Bind pose is taken while the bone sits at this object's origin unrotated; moving the
			// bone to the part's recorded local pose below carries the part's vertices with it.
			gameObjectBindPoses[k] = arrayOfBones[k].worldToLocalMatrix*transform.localToWorldMatrix;
			
			gameObjects[k].transform.localPosition = transforms[k - combined].localPosition;
			gameObjects[k].transform.localRotation = transforms[k - combined].localRotation;
			gameObjects[k].transform.localScale = transforms[k - combined].localScale;
			
			k++;
		}
		
		// Set after the loop, once every vertex exists, since Unity rejects triangle indices past
		// the vertex count.
		newMesh.triangles = triangles.ToArray();
		newMesh.RecalculateNormals();
		// One weight per vertex, so this matches the vertex array length.
		newMesh.boneWeights = weights.ToArray();
		newMesh.bindposes = gameObjectBindPoses;
		newMesh.RecalculateBounds();
		newMesh.Optimize();
		
		// apply the new mesh
		mesh.Clear();
		mesh = newMesh;
		
		// update the skinned mesh renderer
		_renderer.bones = arrayOfBones;
		_renderer.material = partMat;	
		_renderer.sharedMesh = mesh;
		
		transforms.Clear();
		
		DestroyImmediate(trash);
	}
	
	public virtual void ResetMesh () {
		if(gameObjects.Count > 0)
		{
			foreach(GameObject go in gameObjects)
			{
				DestroyImmediate(go);
			}
		}
		
		mesh.Clear();
		gameObjects.Clear();
		meshes.Clear();
	}
	
	/// <summary>
	/// Each flag triggers its action once and is then cleared.
	/// </summary>
	public virtual void Update () {
		if(_add) 
		{
			AddGameObject();
			_add = false;
		}
		
		if(combine) 
		{
			CombineMeshes();
			combine = false;
		}
		
		if(reset) 
		{
			ResetMesh();
			reset = false;
		}
	}
	
	public virtual void Main () {
	}
}
