/*
 * Finds prefabs and audio clips by name in fixed Resources folders, keeps each one it finds in a
 * per-category dictionary, and runs two object pools of effect instances. Other code reaches it
 * through a static lookup of a scene object. Awake must run before the Get methods, because it
 * creates the caches, picks the Russian or English tower voice arrays and builds both pools. On a
 * pool miss, CreateFX instantiates a prefab from GetFXByName and stamps the lowercased name on the
 * new instance, so later name searches in the pool can match it. The Clean methods destroy pooled
 * instances and replace the pool, while ReleaseSessionFXPool hands busy session effects back
 * through Release.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;

/// <summary>
/// Serializable, so Unity shows name and prefab as editable fields wherever an array or field of
/// this type appears in the Inspector.
/// </summary>
[System.Serializable]
public class LibraryObject
{
    public string name;
    public GameObject prefab;
}

/// <summary>
/// Incapsulates clip and relative sound volume
/// </summary>
[System.Serializable]
public class LibrarySound
{
    public string name;
    public AudioClip source;
    public bool timeScale;
	public int sessionLimit;
    public float relativeVolume = 1.0f;
}

/// <summary>
/// Handlers audio resources settings
/// </summary>
public class Library : BaseMediator
{
    public GameObject tileEditorPrefab;

    /// <summary>
    /// Filled in the Inspector. When the current language is not "Russian", Awake replaces the
    /// first two arrays with the English ones and then indexes them by name.
    /// </summary>
    public LibrarySound[] voiceNTowerIdle;
    public LibrarySound[] voiceNTowerCombat;
    public LibrarySound[] voiceNTowerIdleEnglish;
    public LibrarySound[] voiceNTowerCombatEnglish;

    /// <summary>
    /// Both pools are replaced by the Clean methods, so callers should read them through UIFXPool
    /// and SessionFXPool each time instead of keeping an old reference.
    /// </summary>
    protected com.fenbenix.td.utils.pool.ReusableObjectPool<GameObjectReusable> _uiFXPool;
    protected com.fenbenix.td.utils.pool.ReusableObjectPool<GameEntity> _sessionFXPool;

    private Library() 
    {
        // force private constructor
    }

    // Static singleton
    private static Library s_Instance = null;

    public com.fenbenix.td.utils.pool.ReusableObjectPool<GameObjectReusable> UIFXPool
    {
        get { return _uiFXPool; }
    }

    public com.fenbenix.td.utils.pool.ReusableObjectPool<GameEntity> SessionFXPool
    {
        get { return _sessionFXPool; }
    }

    public static Library instance
    {
        get
        {
            // Searches the scene once and keeps the component until OnDestroy clears it. The plain
            // LIBRARY_NAME is tried first, then the same name with "(Clone)", the suffix Unity
            // appends to instantiated copies. One of the two must exist and carry a Library
            // component before the first access.
            if (s_Instance == null)
			{
				// источники ссылки на библиотеку
				// 1. Есть сцена Loader
				// Loader загружает 1 уровень, и прайваты уровня переносит в Level2
                GameObject library = GameObject.Find(Constants.LIBRARY_NAME);
				if (library == null)
				{
					// 2. сцена уровня
					// Level оставляет из себя только Library
					library = GameObject.Find(Constants.LIBRARY_NAME + "(Clone)");
				}
                s_Instance = library.GetComponent<Library>();
            }

            return s_Instance;
        }
    }

	/// <summary>
	/// Unlike instance, this searches only the plain name and does not try the "(Clone)" form. A
	/// missing object returns false.
	/// </summary>
	public static bool Exists()
	{
		if (s_Instance == null)
        {
            GameObject library = GameObject.Find(Constants.LIBRARY_NAME);
            if (library != null)
                s_Instance = library.GetComponent<Library>();
        }

        return s_Instance != null;
	}

    public void OnDestroy()
    {
        // Clearing the cached reference makes the next instance or Exists call search the scene
        // again rather than return a destroyed component.
        s_Instance = null;
    }

    /// <summary>
    /// Per-category caches filled lazily by the Get...ByName methods; they stay null until Awake
    /// runs.
    /// </summary>
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> towerPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> bulletPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> creepPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> fxPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, AudioClip> sfxPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> enchantPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> magicPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> notificationPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> othersPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> mapObjectsPrefabs { get; private set; }
    [HideInInspector]
    public List<GameObject> obstaclesPrefabs { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, GameObject> cutscenePrefabs { get; private set; }

    // Voices
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, AudioClip> voiceNTowerIdleSet { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, AudioClip> voiceNTowerCombatSet { get; private set; }
    [HideInInspector]
    public System.Collections.Generic.Dictionary<string, AudioClip> voicesSet { get; private set; }


    public override void Awake()
    {
        base.Awake();


        towerPrefabs = new Dictionary<string, GameObject>();
        bulletPrefabs = new Dictionary<string, GameObject>();
        creepPrefabs = new Dictionary<string, GameObject>();
        fxPrefabs = new Dictionary<string, GameObject>();
        sfxPrefabs = new Dictionary<string, AudioClip>();
        notificationPrefabs = new Dictionary<string, GameObject>();
        enchantPrefabs = new Dictionary<string, GameObject>();
       magicPrefabs = new Dictionary<string, GameObject>();
        othersPrefabs = new Dictionary<string, GameObject>();
        mapObjectsPrefabs = new Dictionary<string, GameObject>();
		obstaclesPrefabs = new List<GameObject>();
        cutscenePrefabs = new Dictionary<string, GameObject>();
        voiceNTowerIdleSet = new Dictionary<string, AudioClip>();
        
        // Any language other than exactly "Russian" swaps in the English arrays before the sets
        // are built, so both sets come from one language's arrays.
        if(Localization.instance.currentLanguage != "Russian")
        {
            voiceNTowerIdle = voiceNTowerIdleEnglish;
        }
        if(Localization.instance.currentLanguage != "Russian")
        {
            voiceNTowerCombat = voiceNTowerCombatEnglish;
        }
       
        // Dictionary.Add throws on a repeated key, so each voice name must be unique within its
        // array.
        foreach (var voice in voiceNTowerIdle)
        {
            voiceNTowerIdleSet.Add(voice.name, voice.source);
        }
        
        voiceNTowerCombatSet = new Dictionary<string, AudioClip>();
        foreach (var voice in voiceNTowerCombat)
        {
            voiceNTowerCombatSet.Add(voice.name, voice.source);
        }
        
        voicesSet = new Dictionary<string, AudioClip>();

#region Init pools

        // The creator lambda runs later, when the pool has no free match, so this._uiFXPool is
        // already assigned when it reads Size. It returns null for a null argument and otherwise
        // builds the object through CreateFX.
        this._uiFXPool = new com.fenbenix.td.utils.pool.ReusableObjectPool<GameObjectReusable>(
            // Функтор создания новых объектов в случае, если в пуле нет свободных
            new com.fenbenix.td.utils.pool.DefaultCreator<GameObjectReusable>(arg => arg != null 
                ? this.CreateFX<GameObjectReusable>(arg, this._uiFXPool.Size)
                : null
            )
            ,
            null
        );

	    // On this first call _sessionFXPool is still null, so nothing is destroyed and only a new
	    // pool is built.
	    this.CleanSessionFXPool();

#endregion // Init pools

    }
    
	public GameObjectReusable GetUIFXObjectByName(string name)
	{
		// Lowercasing matches the ObjectName that CreateFX stamps on new UI effects, and the
		// "(Clone)" form also matches objects that kept Unity's suffix. Example: "Spark" matches
		// "spark" or "spark(Clone)", and on a miss "spark" is passed on, so CreateFX loads
		// Prefabs/FX/spark.
		name = name.ToLower();
		GameObjectReusable fx = _uiFXPool.GetFreeObject(
			fxd => fxd.ObjectName == name || fxd.ObjectName == name + "(Clone)"
            , name
		);		
	
		return fx;
	}

	public GameObjectReusable GetUIFXObjectByPrefab(GameObject prefab)
	{
		GameObjectReusable fx = this.GetUIFXObjectByName(prefab.name);
		
		if(null == fx)
		{
            // Fallback when the name search returns nothing. It compares the prefab's name without
            // lowercasing and hands the prefab itself on, so CreateFX takes its GameObject branch,
            // which does not set ObjectName.
            fx = _uiFXPool.GetFreeObject(
				fxd => fxd.ObjectName == prefab.name
                , prefab
			);
		}
		
		return fx;
	}

    /// <summary>
    /// Creator for both pools. A string loads the FX prefab of that name and names the instance
    /// with it as given. It stores the lowercased form in ReusableName for a GameEntity or in
    /// ObjectName for a GameObjectReusable, the fields the pool predicates compare. A GameObject
    /// instantiates the FX prefab with that object's name and sets neither field; any other type
    /// returns null.
    /// </summary>
    protected T CreateFX<T>(object name, int index)
        where T : UnityEngine.Component
    {
        if (name is string)
        {
            string param = (string)name;
            GameObject instance = Object.Instantiate(GetFXByName(param)) as GameObject;
            instance.transform.name = param;

            // The GameEntity test comes first; the GameObjectReusable test runs only when the
            // component is not a GameEntity.
            GameEntity entity = instance.GetComponent<T>() as GameEntity;
            if (null != entity)
            {
                entity.ReusableName = param.ToLower();
            }
            else
            {
                GameObjectReusable gobject = instance.GetComponent<T>() as GameObjectReusable;

                if (null != gobject)
                {
                    gobject.ObjectName = param.ToLower();
                }
            }

            return instance.GetComponent<T>();
        }
        else if (name is GameObject)
        {
            GameObject instance = Object.Instantiate(GetFXByName((name as GameObject).name)) as GameObject;
            return instance.GetComponent<T>();
        }

        return null;
    }

	/// <summary>
	/// Session effects are matched on their ReusableName against the lowercased name. Activate runs
	/// only when an object was obtained.
	/// </summary>
	public GameEntity GetSessionFXObjectByName(string name)
	{
		// The predicate lowercases name again for every object it tests, while the raw name goes
		// to the creator, which lowercases it in CreateFX.
		GameEntity fx = _sessionFXPool.GetFreeObject(
			fxd => fxd.ReusableName == name.ToLower()
            , name
		);

		if (null != fx)
        {
            fx.Activate();
        }
		
		return fx;
	}

    /// <summary>
    /// Same lookup as the one-argument overload, but activation can be delayed. With timer 0.5 the
    /// object is returned at once and DelayedActivate calls Activate after 0.5 seconds of scaled
    /// game time; a timer of 0 or below activates it immediately.
    /// </summary>
    public GameEntity GetSessionFXObjectByName(string name, float timer)
    {
        GameEntity fx = _sessionFXPool.GetFreeObject(
			fxd => fxd.ReusableName == name.ToLower()
            , name
		);

        if (null != fx)
        {
             if (timer > 0)
             {
                 StartCoroutine(DelayedActivate(fx, timer));
             }
             else
             {
                 fx.Activate();
             }
        }

        return fx;
    }

    public GameEntity PoolSessionFXObjectByName(string name)
	{
        // Builds a fresh session effect directly through CreateFX, without searching the pool's
        // free objects and without calling Activate.
        GameEntity fx = this.CreateFX<GameEntity>(name, this._sessionFXPool.Size);
		
		return fx;
	}


    System.Collections.IEnumerator DelayedActivate(GameEntity fx, float timer)
    {
        yield return new WaitForSeconds(timer);

        fx.Activate();
    }

	/// <summary>
	/// Activate is called a second time after GetSessionFXObjectByName has already activated any
	/// object found by its name.
	/// </summary>
	public GameEntity GetSessionFXObjectByPrefab(GameObject prefab)
	{
		GameEntity fx = this.GetSessionFXObjectByName(prefab.name);

		if(null == fx)
		{
            fx = _sessionFXPool.GetFreeObject(
				fxd => fxd.ReusableName == prefab.name || fxd.ReusableName == prefab.name + "(Clone)"
                , prefab
			);
		}

        if (null != fx)
        {
            fx.Activate();
        }
		
		return fx;
	}

	public void CleanSessionFXPool()
	{
		// Destroys the GameObject of each entity listed in AllObjects through its cached info,
		// then replaces the pool so later lookups start from an empty one. Unity's Destroy takes
		// effect at the end of the frame.
		if(null != _sessionFXPool)
        {
            foreach (GameEntity entity in _sessionFXPool.AllObjects)
            {
                GameObject.Destroy(entity.info.gameObject);
            }
        }

        this._sessionFXPool = new com.fenbenix.td.utils.pool.ReusableObjectPool<GameEntity>(
            // Функтор создания новых объектов в случае, если в пуле нет свободных
            new com.fenbenix.td.utils.pool.DefaultCreator<GameEntity>(arg => arg != null
                ? this.CreateFX<GameEntity>(arg, this._sessionFXPool.Size)
                : null
            )
            ,
            null
        );
	}

	public void CleanUIFXPool()
	{
        // Mirrors CleanSessionFXPool for UI effects: it destroys through cachedGameObject and
        // clears the old pool before replacing it.
        if (null != this._uiFXPool)
        {
            foreach (GameObjectReusable entity in this._uiFXPool.AllObjects)
            {
                GameObject.Destroy(entity.cachedGameObject);
            }
        }
        this._uiFXPool.Clear();
         this._uiFXPool = new com.fenbenix.td.utils.pool.ReusableObjectPool<GameObjectReusable>(
            // Функтор создания новых объектов в случае, если в пуле нет свободных
            new com.fenbenix.td.utils.pool.DefaultCreator<GameObjectReusable>(arg => arg != null 
                ? this.CreateFX<GameObjectReusable>(arg, this._uiFXPool.Size)
                : null
            )
            ,
            null
        );
	}

	public void ReleaseSessionFXPool()
	{
        // The BusyCount check skips the copy when nothing is in use. Busy objects are copied to an
        // array so the loop walks a snapshot while Release runs on each entity.
        if (null != this._sessionFXPool && this._sessionFXPool.BusyCount > 0)
        {
            GameEntity[] objects = this._sessionFXPool.BusyObjects.ToArray();

            foreach (GameEntity entity in objects)
            {				
                entity.Release();
            }
        }
	}

    public GameObject GetTowerByName(string name)
	{
		GameObject go = null;
		
		// Cache first, then Resources. Example: "Archer" loads Prefabs/Entities/Towers/Archer
		// once, and later calls return the cached prefab. Only non-null results are stored, so a
		// missing name is loaded again on every call and returns null. Keys use the default
		// case-sensitive comparer, so "archer" and "Archer" are cached separately.
		if (!towerPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/Entities/Towers/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/Entities/Towers/" + name);

            if(go != null)
			    towerPrefabs.Add(name, go);
		}
		
		return go;
	}
    
    public GameObject GetMagicByName(string name)
	{
        GameObject go = null;
		
        // Same cache-then-load steps as GetTowerByName, under Prefabs/Entities/Magics/.
        if (!magicPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/Entities/Magics/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/Entities/Magics/" + name);

            if(go != null)
			    magicPrefabs.Add(name, go);
		}
		
		return go;
	}

	public GameObject GetBulletByName(string name)
	{
		GameObject go = null;
		
		// Same cache-then-load steps, under Prefabs/Entities/Bullets/.
		if (!bulletPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/Entities/Bullets/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/Entities/Bullets/" + name);

            if(go != null)
			    bulletPrefabs.Add(name, go);
		}
		
		return go;
	}	

	public GameObject GetCreepByName(string name)
	{
		GameObject go = null;
		
		// Same cache-then-load steps, under Prefabs/Entities/Creeps/.
		if (!creepPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/Entities/Creeps/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/Entities/Creeps/" + name);

            if (go != null)
                creepPrefabs.Add(name, go);
		}
		
		return go;
	}
	
	public GameObject GetNotificationByName(string name)
	{
		GameObject go = null;
		
		// Same cache-then-load steps, under Prefabs/GUI/Notifications/.
		if (!notificationPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/GUI/Notifications/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/GUI/Notifications/" + name);

            if(go != null)
			    notificationPrefabs.Add(name, go);
		}
		
		return go;
	}

	public GameObject GetMapObjectByName(string name)
	{
        GameObject go = null;

		// tileEditorPrefab is returned for "EditorFieldTilePrefab" before the cache and the
		// Resources path are tried.
		if (name == "EditorFieldTilePrefab")
			return tileEditorPrefab;
		// If Awake has not yet created mapObjectsPrefabs, the block is skipped and null is
		// returned without a load.
		if (mapObjectsPrefabs != null && !mapObjectsPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/Entities/MapObjects/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/Entities/MapObjects/" + name);

            if(go != null)
			    mapObjectsPrefabs.Add(name, go);
		}
		
		return go;
	}
	
	public GameObject GetOthersByName(string name)
	{
		GameObject go = null;
		
		// Same cache-then-load steps, under Prefabs/Entities/Others/.
		if (!othersPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/Entities/Others/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/Entities/Others/" + name);

            if(go != null)
			    othersPrefabs.Add(name, go);
		}
		
		return go;
	}

	public GameObject GetFXByName(string name)
	{
		GameObject go = null;
		
		// Also the prefab source for CreateFX, so every pooled effect instance is built from a
		// prefab under Prefabs/FX/.
		if(!fxPrefabs.TryGetValue(name, out go))
		{
            go = ResourceManager.Instance.LoadUnityResource(
                "Prefabs/FX/" + name, typeof(GameObject)
            ) as GameObject;

            com.fenbenix.td.utils.Logger.Assert(null == go, "No GameObject found in Prefabs/FX/" + name);

            if(go != null)
			    fxPrefabs.Add(name, go);
		}
		
		return go;
	}
	//для воспроизведения звуков
    public AudioClip GetSFXByName(string name)
    {
        AudioClip audio = null;

        // Clips load from Sounds/SFX/ and are cached only when found, like the prefab getters.
        if (!sfxPrefabs.TryGetValue(name, out audio))
        {
            audio = ResourceManager.Instance.LoadUnityResource(
                "Sounds/SFX/" + name, typeof(AudioClip)
            ) as AudioClip;

            com.fenbenix.td.utils.Logger.Assert(null == audio, "No GameObject found in Sounds/SFX/" + name);

            if (audio != null)
                sfxPrefabs.Add(name, audio);
        }

        return audio;
    }
    public AudioClip GetVoiceByName(string name)
    {
        AudioClip audio = null;

        // Loads from Sounds/Voices/ with the same cache-then-load steps, storing found clips in
        // sfxPrefabs.
        if (!sfxPrefabs.TryGetValue(name, out audio))
        {
            audio = ResourceManager.Instance.LoadUnityResource(
                "Sounds/Voices/" + name, typeof(AudioClip)
            ) as AudioClip;

            com.fenbenix.td.utils.Logger.Assert(null == audio, "No GameObject found in Sounds/Voices/" + name);

            if (audio != null)
                sfxPrefabs.Add(name, audio);
        }

        return audio;
    }
}
