// Stand-in-only frame runner of the Unity engine stand-in: the host and the tests call Engine.Frame() where Unity runs its player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitFor;
		internal float resumeAt;
		internal int steppedFrame = -1;
		internal bool done;
	}

	public static class Engine
	{
		/// Unscaled seconds that one frame lasts.
		public static float FrameStep = 0.05f;

		internal static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly List<KeyValuePair<float, Action>> delayed = new List<KeyValuePair<float, Action>>();
		internal static readonly List<Action> beforeFrame = new List<Action>();

		class Invocation { public MonoBehaviour owner; public string method; public float due; public float rate; }

		/// Runs one frame: Start, Update, coroutines, Invoke, LateUpdate, then the end of the frame.
		public static void Frame()
		{
			Time.Advance(FrameStep);
			foreach (Action a in beforeFrame.ToArray()) { beforeFrame.Remove(a); a(); }
			List<MonoBehaviour> live = LiveBehaviours();
			foreach (MonoBehaviour b in live)
				if (!b.started && Live(b)) { b.started = true; Call(b, "Start", null, false); }
			Physics.StepTriggers();
			// Each live, started behaviour gets FixedUpdate exactly once per frame here, between
			// Start and Update, whereas Unity runs it zero or more times per frame on its own
			// fixed timestep.
			foreach (MonoBehaviour b in live) if (b.started && Live(b)) Call(b, "FixedUpdate", null, false);
			foreach (MonoBehaviour b in live) if (b.started && Live(b)) Call(b, "Update", null, false);
			StepCoroutines(false);
			foreach (var d in delayed.Where(d => d.Key <= Time.time).ToList()) { delayed.Remove(d); d.Value(); }
			foreach (Invocation inv in invocations.Where(i => i.due <= Time.time).ToList())
			{
				if (!invocations.Contains(inv)) continue;
				if (inv.rate >= 0f) inv.due += Math.Max(inv.rate, 0.0001f); else invocations.Remove(inv);
				if (!inv.owner.destroyed && inv.owner.gameObject.activeInHierarchy) Call(inv.owner, inv.method, null, false);
			}
			foreach (MonoBehaviour b in live) if (b.started && Live(b)) Call(b, "LateUpdate", null, false);
			StepCoroutines(true);
			EndFrame();
		}

		/// Runs frames until the condition holds or the count runs out; true when it held.
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++) { if (condition()) return true; Frame(); }
			return condition();
		}
		public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

		/// Drops every object and timer (a fresh engine for the next test); PlayerPrefs stay in their file.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			GameObject.all.Clear();
			coroutines.Clear(); invocations.Clear(); delayed.Clear(); pendingDestroy.Clear(); beforeFrame.Clear();
			Physics.ResetState();
			Time.ResetClock();
			Application.ResetState();
			Input.ResetState();
		}

		static void EndFrame()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in batch) o.DestroyNow();
			}
		}

		static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.owner != null && !b.owner.destroyed && b.owner.activeInHierarchy; }

		static List<MonoBehaviour> LiveBehaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components) if (c is MonoBehaviour m && !m.destroyed) list.Add(m);
			return list;
		}

		internal static void Delay(float seconds, Action action) { delayed.Add(new KeyValuePair<float, Action>(Time.time + seconds, action)); }

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
			c.stack.Push(routine);
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c, false);
			return c;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.steppedFrame == Time.frameCount && !endOfFrame) continue;
				if (c.owner.destroyed || c.owner.owner.destroyed) { Finish(c); continue; }
				if (endOfFrame != c.waitFor is WaitForEndOfFrame) continue;
				Step(c, true);
			}
		}

		static void Step(Coroutine c, bool resumed)
		{
			c.steppedFrame = Time.frameCount;
			if (resumed && !Ready(c)) return;
			c.waitFor = null;
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.waitFor = y ?? new object();
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				if (y is Coroutine inner && inner.done) { c.waitFor = null; continue; }
				return;
			}
		}

		static bool Ready(Coroutine c)
		{
			object w = c.waitFor;
			if (w is WaitForSeconds) return Time.time >= c.resumeAt;
			if (w is Coroutine inner) return inner.done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is WWW www) return www.isDone;
			// Any other yielded value resumes at the next frame's coroutine step after Update, so
			// a WaitForFixedUpdate does not resume after FixedUpdate as it does in Unity.
			return true;
		}

		static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }

		internal static void StopCoroutines(Component owner, string methodName)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && (methodName == null || c.methodName == methodName)).ToList()) Finish(c);
		}
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner == owner && c.root == routine).ToList()) Finish(c);
		}
		internal static void StopCoroutine(Coroutine c) { if (c != null) Finish(c); }

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
		{
			invocations.Add(new Invocation { owner = owner, method = method, due = Time.time + Math.Max(0f, time), rate = rate });
		}
		internal static void CancelInvokes(Component owner, string method) { invocations.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour owner, string method) { return invocations.Any(i => i.owner == owner && (method == null || i.method == method)); }

		// ---- reflection ----
		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Methods(Type type, string name)
		{
			if (!methodCache.TryGetValue((type, name), out MethodInfo[] found))
			{
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod));
				methodCache[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		/// Calls a message method by name as Unity does (any access level, with or without the one argument); false when there is none.
		internal static bool Call(object target, string name, object arg, bool withArg)
		{
			MethodInfo[] methods = Methods(target.GetType(), name);
			if (methods.Length == 0) return false;
			MethodInfo m = (withArg ? null : methods.FirstOrDefault(x => x.GetParameters().Length == 0))
				?? methods.FirstOrDefault(x => x.GetParameters().Length == 1 && (arg == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
				?? methods.FirstOrDefault(x => x.GetParameters().Length == 0);
			if (m == null)
			{
				if (withArg) Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": the argument does not fit");
				return false;
			}
			try
			{
				object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine, name);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		internal static object Invoke(object target, string name, object arg)
		{
			MethodInfo m = Methods(target.GetType(), name).FirstOrDefault(x => x.GetParameters().Length == (arg == null ? 0 : 1)) ?? Methods(target.GetType(), name).FirstOrDefault();
			if (m == null) { Debug.LogError("Coroutine '" + name + "' couldn't be started!"); return null; }
			return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
		}

		internal static bool IsNamed(Type t, string name) { return t.Name == name || t.FullName == name; }

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t;
				try { t = a.GetTypes().FirstOrDefault(x => IsNamed(x, name) && typeof(Component).IsAssignableFrom(x)); }
				catch (ReflectionTypeLoadException) { continue; }
				if (t != null) return t;
			}
			throw new ArgumentException("AddComponent: class '" + name + "' not found");
		}

		// ---- serialized fields ----
		/// Unity's serializer leaves no serialized field of a script null: strings become "", arrays and
		/// lists empty, [Serializable] classes new instances (to a depth of 7); so does the stand-in.
		internal static void InitSerializedFields(object target, int depth = 0)
		{
			if (depth > 7 || target.GetType().Assembly == typeof(Engine).Assembly) return;
			for (Type t = target.GetType(); t != null && !EngineBase(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(target) != null) continue;
					Type ft = f.FieldType;
					object value = null;
					if (ft == typeof(string)) value = "";
					else if (ft.IsArray && ft.GetArrayRank() == 1) value = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
					else if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						value = Activator.CreateInstance(ft);
						InitSerializedFields(value, depth + 1);
					}
					if (value != null) f.SetValue(target, value);
				}
		}

		// ---- Instantiate's copy ----
		static bool EngineBase(Type t) { return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour); }

		/// Copies the fields Unity would serialize (all fields of the stand-in's own types), remapping references inside the copied tree.
		internal static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			bool stub = from.GetType().Assembly == typeof(Engine).Assembly;
			for (Type t = from.GetType(); t != null && !EngineBase(t) && t != typeof(object); t = t.BaseType)
			{
				bool stubLevel = stub || t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!stubLevel && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
				}
			}
			if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
		}

		/// <summary>
		/// A delegate field, or a field whose class Unity would not serialize, keeps the source's
		/// reference here, whereas a Unity clone keeps whatever its own field initializers give; a
		/// [Serializable] class with a parameterless constructor is copied field by field, private
		/// fields included.
		/// </summary>
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate) return v;
			if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : v;
			if (depth > 8) return v;
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return copy;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (t.IsValueType) return v;
			if (t.IsSerializable && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return ShallowCopy(v, map, depth + 1);
			return v;
		}

		internal static object ShallowCopy(object v, Dictionary<object, object> map, int depth = 0)
		{
			object copy = Activator.CreateInstance(v.GetType(), true);
			for (Type t = v.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && (map == null || !EngineBase(t))) f.SetValue(copy, map == null ? f.GetValue(v) : CopyValue(f.GetValue(v), map, depth));
			return copy;
		}
	}
}
