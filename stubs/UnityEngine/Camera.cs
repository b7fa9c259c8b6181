// Stand-in for UnityEngine.Camera (Unity engine): renders nothing; does the projection math between screen, viewport and world.
using System.Linq;

namespace UnityEngine
{
	[System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = Color.black;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); } set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); } }
		public float pixelWidth { get { return pixelRect.width; } }
		public float pixelHeight { get { return pixelRect.height; } }
		/// <summary>
		/// Setting aspect is ignored in this stub, so the ratio always comes from pixelRect; Unity
		/// keeps a set aspect and projects with it until ResetAspect is called.
		/// </summary>
		public float aspect { get { return pixelHeight == 0f ? 1f : pixelWidth / pixelHeight; } set { } }
		/// <summary>
		/// Always zero in this stub; Unity gives the camera's velocity in world space.
		/// </summary>
		public Vector3 velocity { get { return Vector3.zero; } }

		public static Camera main { get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); } }
		public static Camera mainCamera { get { return main; } }
		/// <summary>
		/// This stub gives the main camera; in Unity, Camera.current is the camera being rendered
		/// and is null outside rendering.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); } }

		public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; } }
		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (orthographic) return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint(position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w == 0f ? 1f : clip.w;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Matrix4x4 inverse = (projectionMatrix * worldToCameraMatrix).inverse;
			float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
			Vector3 near = inverse.MultiplyPoint(new Vector3(x, y, -1f));
			Vector3 far = inverse.MultiplyPoint(new Vector3(x, y, 1f));
			Vector3 dir = (far - near).normalized;
			Vector3 forward = transform.forward;
			float along = Vector3.Dot(dir, forward);
			if (orthographic) return near + forward * (position.z - nearClipPlane);
			return near + dir * ((position.z - nearClipPlane) / (along == 0f ? 1f : along));
		}
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { Rect r = pixelRect; return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z); }
		public Vector3 ViewportToScreenPoint(Vector3 position) { Rect r = pixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
		/// <summary>
		/// Does nothing in this stub; Unity renders the camera on the spot.
		/// </summary>
		public void Render() { }
	}
}
