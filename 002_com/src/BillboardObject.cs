using UnityEngine;

/// <summary>
/// Keeps its object turned to the main camera; also makes the quad meshes billboards use.
/// </summary>
public class BillboardObject : MonoBehaviour
{
	public void LateUpdate()
	{
		Camera camera = Camera.main;
		if (null != camera)
			transform.rotation = camera.transform.rotation;
	}

	/// <summary>
	/// A quad of width by height in the XY plane, centred on the origin, facing -Z.
	/// </summary>
	public static Mesh CreateQuadScaled(int width, int height)
	{
		float x = width * 0.5f;
		float y = height * 0.5f;

		Mesh mesh = new Mesh();
		mesh.vertices = new Vector3[]
		{
			new Vector3(-x, -y, 0), new Vector3(x, -y, 0), new Vector3(x, y, 0), new Vector3(-x, y, 0)
		};
		mesh.uv = new Vector2[]
		{
			new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1)
		};
		mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}
}
