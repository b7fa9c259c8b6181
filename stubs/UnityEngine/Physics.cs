// Stand-in for Unity's colliders, Rigidbody and Physics (Unity engine): no physics engine; each frame overlapping trigger colliders get OnTriggerEnter/OnTriggerExit, and Raycast tests the colliders' spheres.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return gameObject.GetComponentInParent<Rigidbody>(); } }
		public PhysicMaterial material { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
		/// <summary>
		/// MeshCollider uses this unchanged, so a mesh collider is an empty box at its transform's
		/// position and is tested as a point; Unity gives the world-space box around the collider's
		/// shape.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		/// The radius of the sphere this collider is tested as, in world units.
		internal virtual float Reach { get { Vector3 e = bounds.extents; return Mathf.Max(e.x, Mathf.Max(e.y, e.z)); } }
		internal virtual Vector3 Center { get { return bounds.center; } }
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Physics.Hit(this, ray, distance, out hitInfo); }
		public Vector3 ClosestPointOnBounds(Vector3 position) { Bounds b = bounds; return Vector3.Max(b.min, Vector3.Min(b.max, position)); }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, Abs(transform.lossyScale))); } }
		internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
	}
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal float WorldRadius { get { Vector3 s = BoxCollider.Abs(transform.lossyScale); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); } }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * WorldRadius); } }
		internal override float Reach { get { return WorldRadius; } }
	}
	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = BoxCollider.Abs(transform.lossyScale);
				Vector3 size = Vector3.Scale(new Vector3(radius * 2f, radius * 2f, radius * 2f), s);
				size[direction] = Mathf.Max(height, radius * 2f) * s[direction];
				return new Bounds(transform.TransformPoint(center), size);
			}
		}
		/// A capsule is tested as the sphere of its radius around its centre.
		internal override float Reach { get { Vector3 s = BoxCollider.Abs(transform.lossyScale); return radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)); } }
	}
	public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }
	public class PhysicMaterial : Object { }

	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
	/// <summary>
	/// No simulation runs here, so velocity and gravity never move the body, unlike Unity, which
	/// advances it every physics step.
	/// </summary>
	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public bool detectCollisions { get; set; } = true;
		public RigidbodyConstraints constraints { get; set; }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		/// <summary>
		/// Velocity changes at once, scaled by Time.deltaTime for Force and Acceleration: force
		/// (10,0,0), mass 2 and deltaTime 0.02 add (0.1,0,0). Unity applies forces at the next
		/// physics step over fixedDeltaTime.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode) { velocity += mode == ForceMode.VelocityChange || mode == ForceMode.Impulse ? force / (mode == ForceMode.Impulse ? mass : 1f) : force * Time.deltaTime / (mode == ForceMode.Acceleration ? 1f : mass); }
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
		public void Sleep() { }
		public void WakeUp() { }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
		public Vector3 relativeVelocity { get; internal set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int IgnoreRaycastLayer = 4;
		public const int AllLayers = -1;
		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static IEnumerable<Collider> Live() { return Object.FindObjectsOfType<Collider>().Where(c => c.enabled); }

		internal static void ResetState() { touching.Clear(); }

		static bool Overlap(Collider a, Collider b) { return (a.Center - b.Center).magnitude <= a.Reach + b.Reach; }

		/// Called by Engine.Frame: sends OnTriggerEnter/OnTriggerExit to both objects of every pair of colliders, one of them a trigger, that began or stopped overlapping.
		internal static void StepTriggers()
		{
			Collider[] all = Live().ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					// No Rigidbody is required, unlike Unity, where a trigger message needs one on
					// at least one side, and OnTriggerStay is never sent.
					if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(a, b))
						now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
				}
			foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Send(pair, "OnTriggerEnter");
			foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) if (pair.Item1 && pair.Item2) Send(pair, "OnTriggerExit");
			touching.Clear();
			touching.UnionWith(now);
		}

		static void Send((Collider, Collider) pair, string message)
		{
			if (pair.Item1.gameObject.activeInHierarchy) pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
			if (pair.Item2 && pair.Item2.gameObject.activeInHierarchy && pair.Item1) pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>
		/// Unity tests the collider's real shape and skips colliders the ray starts inside. This
		/// tests a sphere of Reach instead, and from inside it hits where the ray leaves the
		/// sphere.
		/// </summary>
		internal static bool Hit(Collider c, Ray ray, float distance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Vector3 toCenter = c.Center - ray.origin;
			float along = Vector3.Dot(toCenter, ray.direction);
			float d2 = toCenter.sqrMagnitude - along * along, r = c.Reach;
			if (d2 > r * r) return false;
			float t = along - Mathf.Sqrt(r * r - d2);
			if (t < 0f) t = along + Mathf.Sqrt(r * r - d2);
			if (t < 0f || t > distance) return false;
			hit.point = ray.GetPoint(t); hit.distance = t; hit.collider = c; hit.normal = (hit.point - c.Center).normalized;
			return true;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Live())
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && Hit(c, ray, distance, out RaycastHit h) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
			return found;
		}
		public static bool Raycast(Ray ray, float distance) { return Raycast(ray, out RaycastHit _, distance); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance) { return Raycast(new Ray(origin, direction), out hitInfo, distance); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance) { return Raycast(new Ray(origin, direction), distance); }
		/// <summary>
		/// Checks every layer, whereas Unity, given no mask, leaves out the Ignore Raycast layer.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float distance)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Live()) if (Hit(c, ray, distance, out RaycastHit h)) hits.Add(h);
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			return Live().Where(c => (c.Center - position).magnitude <= radius + c.Reach).ToArray();
		}
		public static void IgnoreCollision(Collider a, Collider b) { }
	}
}
