/*
 * Caches the parts of its GameObject in a GameObjectInfo during Awake, then uses that cache to
 * drive activation and shadow visibility. Awake fills only fields that are still null, so values
 * assigned to info beforehand are kept. Update, Activate, HideAll and ActivateCoroutine read what
 * Awake cached. Update does nothing until SetActive or Activate switches the object on, and
 * Activate works only while isWarmedUp is true. While active, Update turns the shadowCaster off
 * once the object's position leaves the main camera's view, and back on when a cached renderer is
 * visible again.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.utils.render;
using UnityEngine;

public class Mediator : BaseMediator, IMediatable
{
	/// <summary>
	/// When true and a renderer is cached, Activate hides that renderer for delayedRendererTimer
	/// seconds before showing it.
	/// </summary>
	public  bool 						delayedRenderer 			 = false;
	public  float						delayedRendererTimer;

	/// <summary>
	/// Defaults to true, so Activate works unless isWarmedUp is set to false; WarmUp is empty here.
	/// </summary>
	protected bool 						_isWarmedUp 				 = true;

	private GameObjectInfo				_info 						 = new GameObjectInfo();

	private bool 						_isActive					 = false;
	
	private UnityEngine.GameObject		_shadowCaster				 = null;
	
	/// <summary>
	/// Created in Awake only when particle emitters exist, so particlesController stays null
	/// otherwise.
	/// </summary>
	private ParticlesController			_particlesController		 = null;

	public Mediator ()
	{

	}

	public override void Update()
	{
		if (!isActive) { return; }
		
		if (null != shadowCaster)
		{
			if (shadowCaster.active)
			{
				// Viewport coordinates run from 0 to 1 across the screen, and z is depth in front
				// of the camera; for example (1.2, 0.5, 10) has x > 1 and turns the shadow off, as
				// does any negative z behind the camera.
				Vector3 temp = Camera.mainCamera.WorldToViewportPoint(info.transform.position);
				if (temp.x < 0 || temp.x > 1 || temp.y < 0 || temp.y > 1 || temp.z < 0)
				{
					shadowCaster.SetActiveRecursively(false);
				}
			}
			else
			{
				// Visibility comes from Unity's renderer culling, so the shadow returns once the
				// regular or skinned renderer is seen by any camera.
				if (null != info.renderer && info.renderer.isVisible)
				{
					shadowCaster.SetActiveRecursively(true);
				}
				else if (null != info.skinnedRenderer && info.skinnedRenderer.isVisible)
				{
					shadowCaster.SetActiveRecursively(true);
				}
			}
		}
	}

	public override void LateUpdate()
	{
		if (!isActive) { return; }
	}

	public override void Awake()
	{
		base.Awake();
		if (null == _info.gameObject) { _info.gameObject = transform.gameObject; }
		if (null == _info.transform) { _info.transform = transform; }
		
		// GetComponentsInChildren includes this transform itself, so children also holds the root;
		// it stays null when the object has no children.
		if (_info.children == null && _info.transform.childCount > 0) { _info.children = _info.transform.GetComponentsInChildren<Transform>(); }
		
		if (_info.children != null)
		{
			foreach(Transform child in _info.children)
			{
				// If several transforms are named Model, the last one in the array wins.
				if (child.name == "Model") { _info.model = child; }
			}
		}
		
		// The renderer is searched under Model when one exists, otherwise under the whole object.
		if (null == _info.renderer)
		{
			if (null != _info.model)
			{
				if(_info.model.gameObject.GetComponentInChildren<Renderer>())
				{
					_info.renderer=_info.model.gameObject.GetComponentInChildren<Renderer>();
					_info.bounds = _info.renderer.bounds;
				}
			}
			else
			{
				if(gameObject.GetComponentInChildren<Renderer>())
				{
					_info.renderer=gameObject.GetComponentInChildren<Renderer>();
					_info.bounds = _info.renderer.bounds;
				}
			}
		}
		
		if (null != _info.model)
		{
			_info.modelRenderers = _info.model.GetComponentsInChildren<Renderer>();
		}
		
		if (null == _info.skinnedRenderer && _info.transform.GetComponentInChildren<SkinnedMeshRenderer>())
		{
			_info.skinnedRenderer = _info.transform.GetComponentInChildren<SkinnedMeshRenderer>();
			// This runs after the plain renderer lookup, so a skinned renderer's bounds replace
			// the ones taken there.
			_info.bounds = _info.skinnedRenderer.bounds;
		}
		
		if (null == _info.rigidBody && gameObject.GetComponent<Rigidbody>()) { _info.rigidBody = gameObject.GetComponent<Rigidbody>(); }
		
		// Unlike the renderer lookup, this checks only the Model object itself or this object, not
		// their children.
		if (null == _info.meshRenderer)
		{
			if (null != _info.model)
			{
				if(_info.model.gameObject.GetComponent<MeshRenderer>())
				{
					_info.meshRenderer=_info.model.gameObject.GetComponent<MeshRenderer>();
				}
			}
			else
			{
				if(gameObject.GetComponent<MeshRenderer>())
				{
					_info.meshRenderer=GetComponent<MeshRenderer>();
				}
			}
		}
		
		if (null == _info.mesh && gameObject.GetComponent<MeshFilter>()) { _info.mesh = GetComponent<MeshFilter>(); }
		
		if (null == _info.animation && _info.gameObject.GetComponent<Animation>()) { _info.animation = GetComponent<Animation>(); }
		
		if (null == _info.collider && gameObject.GetComponent<Collider>()) { _info.collider = GetComponent<Collider>(); }
		
		// Each emitter is registered with the controller under its own name.
		if (_info.particleEmitters == null && gameObject.GetComponentsInChildren<ParticleEmitter>().Length > 0) 
		{ 
			if (_particlesController == null) { _particlesController = new ParticlesController(); }
			_info.particleEmitters = GetComponentsInChildren<ParticleEmitter>();
			foreach (ParticleEmitter item in _info.particleEmitters)
			{
				_particlesController.AddEmitter(item, item.name);
			}
		}
		
		if (_info.particleSystems == null && gameObject.GetComponentsInChildren<ParticleSystem>().Length > 0) { _info.particleSystems = GetComponentsInChildren<ParticleSystem>(); }
	}
	
	public virtual void WarmUp()
	{

	}

	public virtual void Activate()
	{
		// When not warmed up the call does nothing, leaving isActive and the hierarchy as they
		// were.
		if (_isWarmedUp)
		{
			_isActive = true;

			SetActiveAllChildren(true);
			
			info.gameObject.active = true;
			
			if (null != info.renderer && delayedRenderer)
			{
				StartCoroutine(ActivateCoroutine(delayedRendererTimer));
			}
		}
	}
	
	/// <summary>
	/// Keeps the cached renderer hidden for delay seconds while the rest of the hierarchy is
	/// already active.
	/// </summary>
	protected System.Collections.IEnumerator ActivateCoroutine(float delay)
	{
		info.renderer.enabled = false;
		yield return new WaitForSeconds(delay);
		info.renderer.enabled = true;
	}
	
	public virtual void Deactivate()
	{
		SetActiveAllChildren(false);
		
		if (shadowCaster != null)
		{
			shadowCaster.SetActiveRecursively(false);
		}
	}

	 /// <summary>
	 /// Passing true shows and false hides the cached renderer and the renderer of every cached
	 /// child transform, which includes the root.
	 /// </summary>
	 public void HideAll(bool active)
	{
		_info.renderer.enabled = active;
		
		foreach (Transform child in _info.children)
		{
			if (null != child.renderer) { child.renderer.enabled = active; }
		}
	}
	
	public void SetActiveAllChildren(bool active)
	{
		if (null != info.gameObject)
		{
			info.gameObject.SetActiveRecursively(active);
		}
	}
	
	public void SetActive( bool value ) 
	{ 
		_isActive = value; 
	}

	public virtual bool isActive { get { return _isActive; } }
	
	public bool isWarmedUp { set { _isWarmedUp = value; } get { return _isWarmedUp; } }

	public GameObjectInfo info { set { _info = value; } get { return _info; } }

	public UnityEngine.GameObject shadowCaster { set { _shadowCaster = value; } get { return _shadowCaster; } }
	
	public ParticlesController particlesController { get { return _particlesController; } }
	
	/// <summary>
	/// Depth-first, pre-order search: it checks current before its children and returns the first
	/// transform named name, or null.
	/// </summary>
	public Transform SearchForGameObject(Transform current, string name)
	{
		if (current.name == name) { return current; }
		for (int i = 0; i < current.GetChildCount(); i++)
 		{
			Transform obj = SearchForGameObject(current.GetChild(i), name);
			if (obj != null) { return obj; }
 		}
		return null;
	}
	
	/// <summary>
	/// Walks upward from current through its parents and returns the first component of
	/// componentType, or null if none up to the root has one.
	/// </summary>
	public Component SearchForComponent(Transform current, System.Type componentType)
	{
		Component c = current.GetComponent(componentType);
		if (null != c) { return c; }
		else { if (null != current.parent) { c = SearchForComponent(current.parent, componentType); } }
		return c;
	}
}
