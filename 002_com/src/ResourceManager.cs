/*
 * Loads every configured resource one after another through ProfileManager, keeps each result in a
 * name-keyed dictionary, and exposes typed, lazily cached views of them, per-card lookups and
 * avatar materials. StartLoad begins a chain in which each finished transaction stores its result
 * and requests the next setting, reporting progress before each request. When the last setting is
 * stored, card resources are assembled from the loaded lists and LoadCompleted fires. Avatar
 * materials are created per id on demand and get their textures later from a download or from the
 * Steam avatar.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

using UnityEngine;

using com.fenbenix.td.resource;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;

public class ResourceManager : BaseMediator
{
    public static ResourceManager Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// param action = string - "resourceName"
    /// </summary>
    public event Action<string, float, float> LoadingProgressChanged;
    public event EventHandler LoadCompleted;

    public Material defaultAvatarMaterial;
    public const string LOCAL_AVATAR_URL = "local";
    /// <summary>
    /// Avatar entries keyed by id; an empty id is stored under "0".
    /// </summary>
    private Dictionary<string, AvatarResource> _avatarDict = new Dictionary<string, AvatarResource>();
    
    public ResourceSetting[] resourceSettings;
    
    Dictionary<string, object> _resources = new Dictionary<string, object>();
    /// <summary>
    /// Returns whatever the load chain stored under name. An unknown name yields null for reference
    /// types, while for a value type T the cast of null throws.
    /// </summary>
    public T GetResource<T>(string name)
    {
        object r = null;
        _resources.TryGetValue(name, out r);
        return (T)r;
    }
    /// <summary>
    /// Uses only the first setting with the given type, so when several settings share a type this
    /// overload never returns the others.
    /// </summary>
    public T GetResource<T>(ResourceTypes type)
    {
        ResourceSetting rs = resourceSettings.FirstOrDefault(
            delegate(ResourceSetting r){ return r.resourceType == type; } );

        if ( rs != null )
        {
            object r = null;
            _resources.TryGetValue(rs.resourceName, out r);
            return (T)r;
        }
        return default(T);
    }

    private com.fenbenix.td.level.LevelsSL _levels;
    /// <summary>
    /// Each of these properties caches its lookup once the lookup is non-null. Before loading
    /// finishes the lookup returns null, which is not cached, so the next access tries again.
    /// </summary>
    public com.fenbenix.td.level.LevelsSL Levels
    {
        get
        {
            if ( _levels == null )
                _levels = GetResource<com.fenbenix.td.level.LevelsSL>( "levels" );

            return _levels;
        }
    }

    private com.fenbenix.td.talents.TalentsSL _talents;
    public com.fenbenix.td.talents.TalentsSL Talents
    {
        get
        {
            if ( _talents == null )
                _talents = GetResource<com.fenbenix.td.talents.TalentsSL>( "talents" );

            return _talents;
        }
    }

    private com.fenbenix.td.achieve.AchievesSL _achieves;
    public com.fenbenix.td.achieve.AchievesSL Achieves
    {
        get
        {
            if ( _achieves == null )
                _achieves = GetResource<com.fenbenix.td.achieve.AchievesSL>( "achieves" );

            return _achieves;
        }
    }

    private com.fenbenix.td.core.CardsSL _cards;
    public com.fenbenix.td.core.CardsSL Cards
    {
        get
        {
            if ( _cards == null )
                _cards = GetResource<com.fenbenix.td.core.CardsSL>( "cards" );

            return _cards;
        }
    }
    
    /// <summary>
    /// Creeps, primes, map objects, magic, shooters, enchants and towers all share GameEntitiesSL
    /// and differ only by resource name.
    /// </summary>
    private GameEntitiesSL _creeps;
    public GameEntitiesSL Creeps
    {
        get
        {
            if ( _creeps == null )
                _creeps = GetResource<GameEntitiesSL>( "creeps" );

            return _creeps;
        }
    }
    
    private GameEntitiesSL _primes;
    public GameEntitiesSL Primes
    {
        get
        {
            if ( _primes == null )
                _primes = GetResource<GameEntitiesSL>( "primes" );

            return _primes;
        }
    }
    
    private GameEntitiesSL _mapObjects;
    public GameEntitiesSL MapObjects
    {
        get
        {
            if ( _mapObjects == null )
                _mapObjects = GetResource<GameEntitiesSL>( "mapObjects" );

            return _mapObjects;
        }
    }
    
    private com.fenbenix.td.hints.HintsSL _hints;
    public com.fenbenix.td.hints.HintsSL Hints
    {
        get
        {
            if ( _hints == null )
                _hints = GetResource<com.fenbenix.td.hints.HintsSL>( "hints" );

            return _hints;
        }
    }
    
    private GameEntitiesSL _magic;
    public GameEntitiesSL Magic
    {
        get
        {
            if ( _magic == null )
                _magic = GetResource<GameEntitiesSL>( "magic" );

            return _magic;
        }
    }
    
    private GameEntitiesSL _magicShooters;
    public GameEntitiesSL MagicShooters
    {
        get
        {
            if ( _magicShooters == null )
                _magicShooters = GetResource<GameEntitiesSL>( "magic_shooters" );

            return _magicShooters;
        }
    }
    
    private RandomsSL _randoms;
    public RandomsSL Randoms
    {
        get
        {
            if ( _randoms == null )
                _randoms = GetResource<RandomsSL>( "random" );

            return _randoms;
        }
    }
    
    private com.fenbenix.td.randomgroups.RandomGroupsSL _randomGroups;
    public com.fenbenix.td.randomgroups.RandomGroupsSL RandomGroups
    {
        get
        {
            if ( _randomGroups == null )
                _randomGroups = GetResource<com.fenbenix.td.randomgroups.RandomGroupsSL>( "random_groups" );

            return _randomGroups;
        }
    }
    
    private com.fenbenix.td.level.RandomMapsSL _randomLevels;
    public com.fenbenix.td.level.RandomMapsSL RandomLevels
    {
        get
        {
            if ( _randomLevels == null )
                _randomLevels = GetResource<com.fenbenix.td.level.RandomMapsSL>( "randomlevels" );

            return _randomLevels;
        }
    }
    
    private GameEntitiesSL _enchants;
    public GameEntitiesSL Enchants
    {
        get
        {
            if ( _enchants == null )
                _enchants = GetResource<GameEntitiesSL>( "enchants" );

            return _enchants;
        }
    }
    
    private GameEntitiesSL _towers;
    public GameEntitiesSL Towers
    {
        get
        {
            if ( _towers == null )
                _towers = GetResource<GameEntitiesSL>( "towers" );

            return _towers;
        }
    }
    
    private GameEntitiesSL _towerShooters;
    public GameEntitiesSL TowerShooters
    {
        get
        {
            if ( _towerShooters == null )
                _towerShooters = GetResource<GameEntitiesSL>( "shooters" );

            return _towerShooters;
        }
    }

    private com.fenbenix.td.core.ShopCardsSL _shopCards;
    public com.fenbenix.td.core.ShopCardsSL ShopCards
    {
        get
        {
            if ( _shopCards == null )
                _shopCards = GetResource<com.fenbenix.td.core.ShopCardsSL>( "shop" );

            return _shopCards;
        }
    }
    
    private TutorialSL _tutorial;
    public TutorialSL Tutorial
    {
        get
        {
            if ( _tutorial == null )
                _tutorial = GetResource<TutorialSL>( "tutorial" );

            return _tutorial;
        }
    }
    
    private EncyclopediaStorySL _encyclopediaStory;
    public EncyclopediaStorySL EncyclopediaStory
    {
        get
        {
            if ( _encyclopediaStory == null )
                _encyclopediaStory = GetResource<EncyclopediaStorySL>("story");

            return _encyclopediaStory;
        }
    }
    
    private CreditsSL _credits;
    public CreditsSL Credits
    {
        get
        {
            if ( _credits == null )
                _credits = GetResource<CreditsSL>( "credits" );

            return _credits;
        }
    }
    
    private com.fenbenix.td.affecting.modifiers.DamageTypesSL _damageTypes;
    public com.fenbenix.td.affecting.modifiers.DamageTypesSL DamageTypes
    {
        get
        {
            if ( _damageTypes == null )
                _damageTypes = GetResource<com.fenbenix.td.affecting.modifiers.DamageTypesSL>( "damagetypes" );

            return _damageTypes;
        }
    }

    /// <summary>
    /// Null until the load chain finishes and SetupCardResources runs.
    /// </summary>
    public Dictionary<Cards, CardResource> CardResources
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns None before cards are set up. Afterwards, a key missing from the loaded card list
    /// throws KeyNotFoundException from the indexer.
    /// </summary>
    public CardCategories GetCategory( Cards key )
    {
        if ( CardResources != null )
        {
            return CardResources[key].CardSL.category;
        }
        
        return CardCategories.None;
    }

    public override void Awake()
    {
        Instance = this;
        base.Awake();

        if ( resourceSettings.Any(
            delegate( ResourceSetting rs ){ return !rs.download; } ) )
        {
            resourceSettings = resourceSettings.Where(
                delegate( ResourceSetting rs ){ return rs.download = true; } ).ToArray();
        }

    }

    /// <summary>
    /// Passing null resets the counter to 0 and requests the first setting.
    /// </summary>
    public void StartLoad()
    {
        HandleTransaction_Done( null );
    }

    /// <summary>
    /// Index of the next setting to request, which equals the number of results stored so far in
    /// this run.
    /// </summary>
    int _counter;
    void HandleTransaction_Done(ITransaction sender)
    {
        if (sender == null)
        {
            _counter = 0;
        }
        else
        {
            sender.Done -= HandleTransaction_Done;
            // A failed transaction stops the chain: the counter is not advanced, nothing further
            // is requested and LoadCompleted is never raised.
            if (sender.Error != null) return;

            // The result is keyed by the Param of the transaction's ParamAction, and the named
            // getters look it up under that string; a repeated key throws from Dictionary.Add.
            _resources.Add(((sender.Action as ParamAction).Param), sender.GetResult());
            _counter++;
        }

        if (_counter < resourceSettings.Length)
        {
            ResourceSetting rs = resourceSettings[_counter];
            // Reports the start and end fractions for this step: with 4 settings and _counter at
            // 1, it reports 0.25 and 0.5.
            if ( LoadingProgressChanged != null )
                LoadingProgressChanged( rs.resourceName, (float)_counter / (float)resourceSettings.Length, (_counter + 1f)/resourceSettings.Length );

            // The next step runs only when this transaction raises Done, so settings load strictly
            // in array order.
            ITransaction action = ProfileManager.Instance.LoadResource(rs);
            action.Done += HandleTransaction_Done;
        }
        else
        {
            // Card resources need the card, shop, tower, magic, enchant and creep lists, so they
            // are built only after every setting has loaded.
            SetupCardResources();

            if ( LoadCompleted != null )
                LoadCompleted( this, EventArgs.Empty );
        }
    }

    /// <summary>
    /// Builds one CardResource per loaded card. Each is paired with its shop setting and with the
    /// entity named after the card key in its category's list; towers and magic also get the
    /// shooter named by that entity's type. Enchants and creeps get no shooter, other categories
    /// get no entity, and a duplicate card key throws.
    /// </summary>
    private void SetupCardResources()
    {
        CardResources = new Dictionary<Cards, CardResource>();
        ShopCardSettingSL shop;
        GameEntitySL entity;
        GameEntitySL shooter;

        foreach ( CardSL card in Cards.items )
        {
            // Reset on each pass so that a previous card's entity or shooter is never carried into
            // this one.
            shooter = entity = null;
            shop = ShopCards.GetByKey( card.key );
            if ( card.category == CardCategories.Tower )
            {
                entity = Towers.GetEntityWithName( card.key.ToString() );
                if ( entity != null && !string.IsNullOrEmpty( entity.type ) )
                    shooter = TowerShooters.GetEntityWithName( entity.type );
            }
            else if ( card.category == CardCategories.Magic )
            {
                entity = Magic.GetEntityWithName( card.key.ToString() );
                if ( entity != null && !string.IsNullOrEmpty( entity.type ) )
                    shooter = MagicShooters.GetEntityWithName( entity.type );
            }
            else if ( card.category == CardCategories.Enchant )
            {
                entity = Enchants.GetEntityWithName( card.key.ToString() );
            }
            else if ( card.category == CardCategories.Creeps )
            {
                entity = Creeps.GetEntityWithName( card.key.ToString() );
            }

            CardResources.Add( card.key, new CardResource( card, shop, entity, shooter ) );
        }
    }

    public Material GetDefaultAvatarMaterial()
    {
        return GetAvatarMaterial( null, null );
    }

    /// <summary>
    /// Returns the material for an avatar id at once and, if needed, starts filling its texture.
    /// Callers keep the same Material, so a texture set later shows wherever it is already used. An
    /// empty id maps to the shared entry "0" with no URL, which keeps the default texture.
    /// </summary>
    public Material GetAvatarMaterial( string id, string url )
    {
        if ( string.IsNullOrEmpty( id ) )
        {
            id = "0";
            url = null;
        }

        AvatarResource res;
        if ( !_avatarDict.TryGetValue( id, out res ) )
        {
            res = new AvatarResource( id, url, CreateAvatarMaterial() );
            _avatarDict.Add( id, res );
        }

        // A new non-empty URL resets the entry to the never-loaded state so it is fetched again;
        // an empty URL keeps whatever URL the entry already has.
        if ( !string.IsNullOrEmpty( url ) && res.Url != url )
        {
            res.Url = url;
            res.LoadError = string.Empty;
            res.IsLoading = null;
        }

        if ( !string.IsNullOrEmpty( res.Url ) )
        {
            // IsLoading is null before any attempt, true while a download is pending and false
            // once it ends. A load starts only before the first attempt or after a failed one, so
            // an in-flight or successful load is not repeated.
            if ( !string.IsNullOrEmpty( res.LoadError ) || res.IsLoading == null )
            {
                // The local marker downloads nothing. Under Steam login it takes the current
                // user's small avatar; otherwise the default texture stays.
                if ( res.Url == LOCAL_AVATAR_URL )
                {
                    res.IsLoading = false;
                    res.LoadError = string.Empty;
                    if ( ProfileManager.LoginType == LoginTypes.Steam  )
                    {
                        Texture2D tex = SteamAPIProxy.Instance.GetCurrentUserAvatar( SteamAPIProxy.AvatarSizes.Small );
                        if ( null != tex )
                            res.AvatarMaterial.mainTexture = tex;
                    }
                }
                else
                {
                    res.LoadError = string.Empty;
                    res.IsLoading = true;
                    // The wait is named with the entry id, which LoadAvatar_Done uses as the key
                    // back into _avatarDict.
                    WaiterWWW.Instance.Wait( res.Id, res.Url, null, LoadAvatar_Done );
                }
            }
        }

        return res.AvatarMaterial;
    }

    /// <summary>
    /// Records the outcome in the entry; any non-empty LoadError makes the next GetAvatarMaterial
    /// call try again.
    /// </summary>
    void LoadAvatar_Done( object sender, WaiterWWWEventArgs e )
    {
        AvatarResource res = _avatarDict[e.Name];

        res.IsLoading = false;

        if ( e.Timeout )
        {
            res.LoadError = "timeout";
        }
        else if ( !string.IsNullOrEmpty( e.Target.error ) )
        {
            res.LoadError = e.Target.error;
        }
        else
        {
            WWW www = e.Target;

            // Only square images are accepted, and LoadImageIntoTexture replaces the new 50x50
            // texture's contents with the downloaded image. Any other shape is marked with the
            // error "?".
            if ( www.texture.width == www.texture.height )
            {
                res.AvatarMaterial.mainTexture = new Texture2D( 50, 50, TextureFormat.RGB24, false );
                www.LoadImageIntoTexture( res.AvatarMaterial.mainTexture as Texture2D );
            }
            else
            {
                res.LoadError = "?";
            }
        }
    }

    /// <summary>
    /// Each avatar gets its own material, so setting one avatar's texture leaves the others and
    /// defaultAvatarMaterial unchanged; each starts with the default avatar texture.
    /// </summary>
    Material CreateAvatarMaterial()
    {
        return new Material( Shader.Find( "Mobile/Transparent/Transparent Color" ) ){ mainTexture = defaultAvatarMaterial.mainTexture };
    }

    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Loads from Unity's Resources folders by path and type, returning null when nothing matches.
    /// </summary>
    public object LoadUnityResource( string resourceName, Type type )
    {
        return Resources.Load( resourceName, type );
    }
}
