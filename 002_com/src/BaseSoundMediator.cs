/*
 * A pooled sound component. Awake caches its AudioSource and moves info under a shared container.
 * Release stops and clears the clip, resets the flags, moves info back under the container, calls
 * Deactivate, and raises BecameUnused so a subscribed pool can reclaim the object. Release(delay)
 * runs the same steps after waiting in a coroutine.
 */
using UnityEngine;
using System.Collections;
using System;
using com.fenbenix.td.utils.pool;


public class BaseSoundMediator : Mediator, IReusable {

    protected AudioSource _source = null;    
    public bool isPausedStart = false;
    public bool isPausable = false;
    private AudioType _audioType = AudioType.SOUND;
    //ссылки в пул
    public event EventHandler BecameUnused;

    public AudioSource Source {
        get { return _source; }
    }

    public AudioType AudioTypeValue {
        get { return _audioType; }
        set { _audioType = value; }
    }

    /// <summary>
    /// Shared by every instance. The first access reuses an object named SFXPoolContainer, or
    /// creates one at the origin that survives scene loads, and caches it.
    /// </summary>
    static private Transform _container = null;

    static public Transform Container {
        get {
            if (_container == null) {                
                GameObject go = GameObject.Find("SFXPoolContainer");
                if (null == go) {
                    _container = new GameObject("SFXPoolContainer").transform;
                    _container.position = new Vector3(0, 0, 0);
                    UnityEngine.Object.DontDestroyOnLoad(_container.gameObject);
                } else {
                    _container = go.transform;
                }
            }
            return _container;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _source = GetComponent<AudioSource>() as AudioSource;
	info.transform.parent = Container;        
    }


    public void Release()
    {        
        isPausedStart = false;
        isPausable = false;
        _audioType = AudioType.SOUND;
        // The source is stopped and cleared only when a clip is assigned.
        if (null != this.Source && null!= this.Source.clip)
        {
            Source.Stop();
            Source.clip = null;
        }
        this.info.transform.parent = Container;
        Deactivate();
        if (null != BecameUnused)
        {
            BecameUnused(this, EventArgs.Empty);
        }
    }

    public void Release(float delay)
    {
         StartCoroutine(ReleaseCoroutine(delay));
    }

    public IEnumerator ReleaseCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        Release();
    }

    public bool IsNotPoolable { get { return isNotPoolable; } }

    /// <summary>
    /// True only while some handler is subscribed to BecameUnused.
    /// </summary>
    public bool isReleasable { get { return null != BecameUnused; } }

    public bool isNotPoolable = false;
}
