// Stand-ins for Unity's rendering, audio, animation and physics components and assets (Unity engine): no rendering, sound or physics engine; each keeps its state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// This stub always gives a new shader with that name; Unity returns null when no shader of
		/// that name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void SetGlobalFloat(string propertyName, float value) { }
		public static void SetGlobalColor(string propertyName, Color value) { }
		public int renderQueue { get; set; } = 2000;
		public bool isSupported { get { return true; } }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		/// <summary>
		/// Out-of-range coordinates always clamp to the edge in this stub; Unity clamps or repeats
		/// according to wrapMode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		public void Apply() { }
		/// <summary>
		/// This stub decodes nothing and leaves size and pixels as they were, reporting success for
		/// any non-empty data; Unity decodes PNG or JPG data, resizes the texture, and returns
		/// false on bad data.
		/// </summary>
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}
	public class RenderTexture : Texture { }

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.properties) properties[kv.Key] = kv.Value; }
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		T Get<T>(string key, T fallback) { return properties.TryGetValue(key, out object v) && v is T t ? t : fallback; }
		/// <summary>
		/// True here only for a name that has been set on this material; Unity checks whether the
		/// shader declares the property.
		/// </summary>
		public bool HasProperty(string propertyName) { return properties.ContainsKey(propertyName); }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "#offset", Vector2.zero); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { properties[propertyName + "#offset"] = offset; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "#scale", Vector2.one); }
		public void SetTextureScale(string propertyName, Vector2 scale) { properties[propertyName + "#scale"] = scale; }
		public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
		public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.properties) properties[kv.Key] = kv.Value; }
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; }
		public bool receiveShadows { get; set; }
		/// Unity's renderers know whether a camera sees them; there is no camera here, so an enabled renderer on an active object counts as seen.
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		/// <summary>
		/// A box centred on the transform with the lossy scale as its size; Unity's bounds enclose
		/// the rendered mesh in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
		public int sortingOrder { get; set; }
		public Material sharedMaterial { get { return shared.Length > 0 ? shared[0] : null; } set { shared = new[] { value }; } }
		public Material[] sharedMaterials { get { return shared; } set { shared = value ?? new Material[0]; } }
		public Material material { get { return materials.FirstOrDefault(); } set { shared = new[] { value }; instanced = true; } }
		public Material[] materials
		{
			get
			{
				if (!instanced) { shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; }
				return shared;
			}
			set { shared = value ?? new Material[0]; instanced = true; }
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
	}
	public class LineRenderer : Renderer
	{
		public readonly List<Vector3> points = new List<Vector3>();
		public bool useWorldSpace { get; set; } = true;
		public void SetVertexCount(int count) { while (points.Count < count) points.Add(Vector3.zero); if (points.Count > count) points.RemoveRange(count, points.Count - count); }
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
		public float startWidth { get; set; }
		public float endWidth { get; set; }
		public Color startColor { get; set; }
		public Color endColor { get; set; }
	}
	public class TrailRenderer : Renderer { public float time { get; set; } public float startWidth { get; set; } public float endWidth { get; set; } }
	public class ParticleRenderer : Renderer { }

	public struct BoneWeight
	{
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
		public float weight0, weight1, weight2, weight3;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public int[] triangles { get; set; } = new int[0];
		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
		public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; tangents = new Vector4[0]; triangles = new int[0]; boneWeights = new BoneWeight[0]; }
		/// <summary>
		/// Leaves every normal at zero in this stub; Unity computes normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void Optimize() { }
		/// <summary>
		/// The submesh index is ignored in this stub, so every submesh gives the whole triangle
		/// array; Unity returns only that submesh's triangles.
		/// </summary>
		public int[] GetTriangles(int submesh) { return triangles; }
		public void SetTriangles(int[] tris, int submesh) { triangles = tris; }
	}
	public class MeshFilter : Component
	{
		Mesh instance;
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// This stub hands out the shared mesh itself, so edits reach every user of it; Unity
		/// copies the shared mesh on first access.
		/// </summary>
		public Mesh mesh { get { if (instance == null) { instance = sharedMesh ?? new Mesh(); sharedMesh = instance; } return instance; } set { instance = value; sharedMesh = value; } }
	}

	public enum LightType { Spot, Directional, Point }
	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }
	public class AudioClip : Object
	{
		public float length { get; set; }
		public int samples { get; set; }
		public int channels { get; set; } = 1;
		public int frequency { get; set; } = 44100;
		public bool isReadyToPlay { get { return true; } }
	}
	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
	/// Plays nothing: keeps clip, volume and play state; a clip of some length stops playing once that much time has passed.
	public class AudioSource : Behaviour
	{
		float startedAt = -1f;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool ignoreListenerVolume { get; set; }
		public float panLevel { get; set; } = 1f;
		public float pan { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float dopplerLevel { get; set; } = 1f;
		public float time { get; set; }
		public int priority { get; set; } = 128;
		public AudioRolloffMode rolloffMode { get; set; }
		public bool paused { get; private set; }
		public bool isPlaying
		{
			get
			{
				if (startedAt < 0f || paused) return false;
				if (!loop && clip != null && clip.length > 0f && Time.time - startedAt >= clip.length) startedAt = -1f;
				return startedAt >= 0f;
			}
		}
		public void Play() { startedAt = Time.time; paused = false; }
		/// <summary>
		/// The delay is ignored in this stub and play starts at once; Unity waits that many
		/// samples.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		public void Stop() { startedAt = -1f; paused = false; }
		public void Pause() { if (startedAt >= 0f) paused = true; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}
	public class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public bool enabled { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float weight { get; set; } = 1f;
		public float length { get { return clip == null ? 0f : clip.length; } }
		public WrapMode wrapMode { get; set; }
		public int layer { get; set; }
	}
	/// Plays nothing: keeps its clips and which one plays; a clip that is not looping stops once its length has passed.
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		float startedAt;
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }
		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
		public int GetClipCount() { return states.Count; }
		public void AddClip(AnimationClip c, string newName) { RemoveClip(newName); states.Add(new AnimationState { name = newName, clip = c, wrapMode = c == null ? wrapMode : c.wrapMode }); }
		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }
		public bool isPlaying { get { return states.Any(IsPlayingState); } }
		bool IsPlayingState(AnimationState s)
		{
			if (s.enabled && s.wrapMode != WrapMode.Loop && s.wrapMode != WrapMode.PingPong && s.length > 0f && (Time.time - startedAt) * s.speed >= s.length) s.enabled = false;
			return s.enabled;
		}
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && IsPlayingState(s); }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		/// <summary>
		/// The play mode is ignored in this stub: every other state stops, whatever its layer;
		/// Unity's StopSameLayer stops only the states on the same layer.
		/// </summary>
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in states) o.enabled = false;
			s.enabled = true; s.time = 0f; startedAt = Time.time;
			return true;
		}
		/// <summary>
		/// Switches at once in this stub; Unity fades over fadeLength.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }
		public void Blend(string animation) { }
		public void Blend(string animation, float targetWeight) { }
		public void Blend(string animation, float targetWeight, float fadeLength) { }
		/// <summary>
		/// Plays at once in this stub and returns the state itself; Unity starts it after the
		/// current animations finish.
		/// </summary>
		public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
		public AnimationState PlayQueued(string animation, QueueMode queue) { Play(animation); return this[animation]; }
		public void Stop() { foreach (AnimationState s in states) s.enabled = false; }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.enabled = false; }
		public void Rewind() { startedAt = Time.time; }
		public void Rewind(string name) { startedAt = Time.time; }
		public void Sample() { }
	}

	/// Emits nothing: keeps its settings and play state.
	public class ParticleSystem : Component
	{
		bool playing;
		public bool isPlaying { get { return playing; } }
		public bool isStopped { get { return !playing; } }
		public bool isPaused { get; private set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool enableEmission { get; set; } = true;
		public float duration { get; set; } = 5f;
		public float emissionRate { get; set; } = 10f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public float startDelay { get; set; }
		public float startRotation { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float playbackSpeed { get; set; } = 1f;
		public float time { get; set; }
		/// <summary>
		/// Always zero here; Unity counts the live particles.
		/// </summary>
		public int particleCount { get { return 0; } }
		public float gravityModifier { get; set; }
		public int maxParticles { get; set; } = 1000;
		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = true; p.isPaused = false; } }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.playing = false; }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.isPaused = true; }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
		public void Emit(int count) { }
		/// <summary>
		/// Only this system's play flag counts in this stub; Unity's IsAlive() includes children
		/// and stays true while emitted particles remain after a stop.
		/// </summary>
		public bool IsAlive() { return playing; }
		public bool IsAlive(bool withChildren) { return Systems(withChildren).Any(p => p.playing); }
		IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
	}
	public class ParticleEmitter : Component
	{
		public bool emit { get; set; } = true;
		public bool enabled { get; set; } = true;
		public float minSize { get; set; }
		public float maxSize { get; set; }
		public float minEnergy { get; set; }
		public float maxEnergy { get; set; }
		public float minEmission { get; set; }
		public float maxEmission { get; set; }
		public bool useWorldSpace { get; set; }
		public int particleCount { get { return 0; } }
		public void Emit() { }
		public void Emit(int count) { }
		public void ClearParticles() { }
	}
	public class ParticleAnimator : Component { public bool autodestruct { get; set; } }
}
