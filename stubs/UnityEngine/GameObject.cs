// Stand-in for UnityEngine.GameObject (Unity engine): live objects, components, activation, Find, messages, cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool keepOnLoad;
		string tagValue = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			all.Add(this);
			AddComponentInternal(typeof(Transform));
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any integer is accepted, where Unity takes only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// Any string is accepted and compared, where Unity reports an error for a tag that is not
		/// defined in the project, both on setting it and in CompareTag.
		/// </summary>
		public string tag { get { return tagValue; } set { tagValue = value; } }
		public bool CompareTag(string t) { return tagValue == t; }

		public bool activeSelf { get { return activeSelfValue; } }
		public bool activeInHierarchy { get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value) { ChangeActivation(this, () => activeSelfValue = value); }
		public void SetActiveRecursively(bool state) { ChangeActivation(this, () => { foreach (Transform t in transform.Subtree()) t.gameObject.activeSelfValue = state; }); }

		/// Runs a change that may switch objects of the subtree on or off, then sends Awake/OnEnable/OnDisable as Unity does.
		internal static void ChangeActivation(GameObject top, Action change)
		{
			List<Transform> tree = top.transform.Subtree().ToList();
			bool[] before = tree.Select(t => t.gameObject.activeInHierarchy).ToArray();
			change();
			for (int i = 0; i < tree.Count; i++)
			{
				GameObject go = tree[i].gameObject;
				bool now = go.activeInHierarchy;
				if (now == before[i] || go.destroyed) continue;
				if (now) go.Activate();
				else foreach (Component c in go.components.ToArray()) c.Deactivate();
			}
		}

		internal void Activate()
		{
			foreach (Component c in components.ToArray()) c.Wake();
			foreach (Component c in components.ToArray()) c.Enable();
		}

		public Component AddComponent(Type componentType)
		{
			int count = components.Count;
			Component c = AddComponentInternal(componentType);
			// The components it requires, added with it, wake before it.
			if (activeInHierarchy) foreach (Component a in components.Skip(count + 1).Append(c).ToArray()) { a.Wake(); a.Enable(); }
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className) { return AddComponent(Engine.FindType(className)); }

		Component AddComponentInternal(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			Engine.InitSerializedFields(c);
			components.Add(c);
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponentInternal(t);
			return c;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && Engine.IsNamed(c.GetType(), type)); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return transform.Subtree().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent) { Component c = t.gameObject.GetComponent(type); if (c != null) return c; }
			return null;
		}
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (Transform t in transform.Subtree().ToList()) received |= t.gameObject.Deliver(methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			for (Transform t = transform; t != null; t = t.parent) received |= t.gameObject.Deliver(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
		}

		bool Deliver(string methodName, object value)
		{
			if (destroyed || !activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				received |= Engine.Call(c, methodName, value, true);
			}
			return received;
		}

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in all.Where(g => !g.destroyed && g.transform.parent == null && g.name == rootName && g.activeInHierarchy))
				{
					Transform found = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
				return null;
			}
			return all.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => !g.destroyed && g.tagValue == tag && g.activeInHierarchy).ToArray(); }

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer));
			// Cylinder, Plane and Quad get a BoxCollider here; Unity gives a Cylinder a
			// CapsuleCollider and a Plane or Quad a MeshCollider.
			go.AddComponent(type == PrimitiveType.Sphere ? typeof(SphereCollider) : type == PrimitiveType.Capsule ? typeof(CapsuleCollider) : typeof(BoxCollider));
			return go;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			foreach (Transform child in transform.Children().ToList()) child.gameObject.DestroyNow();
			bool wasActive = activeInHierarchy;
			foreach (Component c in components.ToArray().Reverse()) c.Teardown(wasActive);
			destroyed = true;
			Transform parent = transform.parent;
			if (parent != null) parent.children.Remove(transform);
			all.Remove(this);
		}

		/// Copies a tree as Instantiate does: every component with its serialized fields, references inside the tree pointed at the copies.
		internal static GameObject CloneTree(GameObject source, Vector3? position, Quaternion? rotation)
		{
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Transform> tree = source.transform.Subtree().ToList();
			foreach (Transform t in tree)
			{
				// isStatic is not carried over to the copy.
				GameObject copy = new GameObject(t.gameObject.name) { activeSelfValue = t.gameObject.activeSelfValue, tagValue = t.gameObject.tagValue, layer = t.gameObject.layer };
				all.Remove(copy);
				map[t.gameObject] = copy;
				map[t] = copy.transform;
				foreach (Component c in t.gameObject.components.Skip(1))
				{
					if (c.destroyed) continue;
					Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
					cc.owner = copy;
					copy.components.Add(cc);
					map[c] = cc;
				}
			}
			foreach (Transform t in tree)
			{
				GameObject copy = (GameObject)map[t.gameObject];
				Transform ct = copy.transform;
				ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
				if (t != source.transform) ct.SetParentRaw(((GameObject)map[t.gameObject.transform.parent.gameObject]).transform);
				foreach (Component c in t.gameObject.components.Skip(1))
					if (!c.destroyed) Engine.CopyFields(c, (Component)map[c], map);
			}
			GameObject clone = (GameObject)map[source];
			clone.name = source.name + "(Clone)";
			foreach (Transform t in tree) all.Add((GameObject)map[t.gameObject]);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			foreach (Transform t in clone.transform.Subtree().ToList())
				if (t.gameObject.activeInHierarchy && !t.gameObject.destroyed) t.gameObject.Activate();
			return clone;
		}
	}
}
