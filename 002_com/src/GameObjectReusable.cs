using System;
using UnityEngine;
using com.fenbenix.td.utils.pool;

/// <summary>
/// Makes a plain GameObject (a UI or scene effect) poolable: Release stops its particles, hides it
/// and raises BecameUnused so the pool that handed it out takes it back. ObjectName is the name the
/// pool looks it up by.
/// </summary>
public class GameObjectReusable : MonoBehaviour, IReusable
{
    public string ObjectName;

    public bool isNotPoolable = false;

    private GameObject _cachedGameObject;
    private Transform _cachedTransform;

    public event EventHandler BecameUnused;

    public GameObject cachedGameObject
    {
        get
        {
            if (null == _cachedGameObject)
                _cachedGameObject = gameObject;
            return _cachedGameObject;
        }
    }

    public Transform cachedTransform
    {
        get
        {
            if (null == _cachedTransform)
                _cachedTransform = transform;
            return _cachedTransform;
        }
    }

    /// <summary>The particle system on this object or its children, if any.</summary>
    public ParticleSystem ParticleSystem
    {
        get
        {
            ParticleSystem ps = GetComponent<ParticleSystem>();
            return null != ps ? ps : GetComponentInChildren<ParticleSystem>();
        }
    }

    void Awake()
    {
        _cachedGameObject = gameObject;
        _cachedTransform = transform;
        if (string.IsNullOrEmpty(ObjectName))
            ObjectName = name.ToLower();
    }

    public bool IsNotPoolable
    {
        get { return isNotPoolable; }
    }

    /// <summary>
    /// True only while a listener (the pool) is attached to BecameUnused.
    /// </summary>
    public bool isReleasable
    {
        get { return null != BecameUnused; }
    }

    /// <summary>
    /// A non-poolable object is destroyed; a poolable one is stopped, hidden and handed back.
    /// </summary>
    public void Release()
    {
        ParticleSystem ps = ParticleSystem;
        if (null != ps)
            ps.Stop();

        if (IsNotPoolable)
        {
            Destroy(cachedGameObject);
            return;
        }

        cachedGameObject.SetActiveRecursively(false);

        if (null != BecameUnused)
            BecameUnused(this, EventArgs.Empty);
    }
}
