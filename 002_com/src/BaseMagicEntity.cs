/*
 * Pooled spell entity set up at WarmUp from resource data looked up by magicType, with a talent
 * cooldown bonus and its abilities, and owning a child "Shooter". ApplyAtGameEntity records the
 * target, and also the tile when the target is a FieldTileEntity, then activates the entity.
 * Activate plays the spawn effect, applies the entity's own abilities to itself through a pooled
 * Affect, and gives the shooter its target before activating it. OnShoot is the shooter's callback
 * for the shoot effect at the target. RemoveMagic and ResetEntity end affects this shooter left on
 * the tile, release effects, reset the shooter and deactivate the entity.
 */
using System;
using System.Xml.Serialization;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using UnityEngine;
using com.fenbenix.td.map;

public class BaseMagicEntity : GameEntity, IReusable
{
    public event EventHandler BecameUnused;

    protected Card _cardItem;
    protected Cards _magicType;
    protected string _shooterType;
    protected BaseMagicShooter _shooter;
    protected GameEntity _target;

    public Card CardItem {
        get { return _cardItem; }
        set { _cardItem = value; } 
    }

    public Cards magicType
    {
        get { return _magicType; }
        set { _magicType = value; }
    }

    public string shooterType
    {
        get { return _shooterType; }
        set { _shooterType = value; }
    }

    public BaseMagicShooter shooter
    {
        get { return _shooter; }
        set { _shooter = value; }
    }

    public override void Awake()
    {
        base.Awake();

        _entityType = GameEntityTypes.Magic;

        //attach event listeners
        GameManager.Instance.onStateChanged += GameStateHasChanged;
    }

	public override void Activate()
    {
		base.Activate();
		
		if(particlesController != null)
            particlesController.StopAll();

        // The spawn effect appears only when a non-empty name is configured; it is parented and
        // centred on the entity. A zero duration means no auto-destroyer, and ResetMagic releases
        // it instead.
        if (_entityFXSL != null && _entityFXSL.spawnFX != null && !string.IsNullOrEmpty(_entityFXSL.spawnFX.name))
        {
            spawnFX = Library.instance.GetSessionFXObjectByName(_entityFXSL.spawnFX.name.ToLower());

            if (null != spawnFX)
            {
                spawnFX.info.transform.parent = info.transform;
                spawnFX.info.transform.localPosition = Vector3.zero;
				
				if (_entityFXSL.spawnFX.duration != 0.0f)
				{
	                AutoDestroyer autoDestroyer = spawnFX.AddAutoDestroyer();
	                autoDestroyer.InitWithGameManager();
					autoDestroyer.SetDelay = _entityFXSL.spawnFX.duration;
					autoDestroyer.Run();
				}
            }
        }

		// The entity's abilities are applied to itself, with this entity as both target and source
		// and an empty Modifier.
		if (abilityComponent.HasAbilities())
		{
            Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
            if (null != affect)
            {
                affect.InitializeAffect(new Modifier(), abilityComponent.Clone(), 1);
                affect.Activate();
                affect.ApplyToEntityBy(this, this);
            }
		}

        if(null != _shooter)
        {
			// The target must reach the shooter before Activate, because Shoot refuses to fire
			// without currentTargetToShoot.
			_shooter.currentTargetToShoot = _target;
            _shooter.Activate();
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    public override void WarmUp()
	{
		base.WarmUp();
		
	    GameEntitiesSL gameEntitiesSL = ResourceManager.Instance.Magic;
		
	    // Entity data is looked up by the enum value's name.
	    _geEntitySL = gameEntitiesSL.GetEntityWithName(_magicType.ToString());

	    if (_geEntitySL != null)
	    {
	        if (_geEntitySL.type != null)
	        {
	            _shooterType = _geEntitySL.type;
	        }
	        else
	        {
	            Logger.LogWarning("WARNING: No shooter type for tower " + _magicType);
	        }

            //apply base stats
			if (null != modifierComponent && _geEntitySL.setting != null && _geEntitySL.setting.modifier != null)
	            modifierComponent.ApplyModifier(new Modifier(_geEntitySL.setting.modifier.CloneFields()), true);

	        // applying modifiers to magic due to talent bonuses
	        ModifierSL modifierSl = new ModifierSL();

	        modifierSl = BaseTalent.Instance.GetTalentModifierSL(TalentsNameTypes.DecreaseMagicCooldown);

	        if (modifierSl != null)
	        {
	            modifierComponent.ApplyModifier(new Modifier(modifierSl.CloneFields()), false);
	        }

            // Captures base stats plus the talent bonus together as the modifier's default state.
            modifierComponent.currentModifier.SaveToDefault();

			if (_geEntitySL != null && _geEntitySL.setting != null && _geEntitySL.setting.abilities != null)
	            abilityComponent.AddAbilities(_geEntitySL.setting.abilities, true);
		
			if(_geEntitySL.fx != null)
				_entityFXSL = _geEntitySL.fx;
	    }
		
		//setup shooter
		Transform shooterTransform = SearchForGameObject(info.transform, "Shooter");

		if (shooterTransform)
            _shooter = shooterTransform.GetComponent<BaseMagicShooter>();

        if (null != _shooter)
        {
            _shooter.parentEntity = this;
            _shooter.WarmUp();
            _shooter.Deactivate();
        }
        else
        {
            Logger.LogWarning("Shooter not found on tower " + info.transform.name);
        }
	}
		
    /// <summary>
    /// A null entity returns null and nothing is activated.
    /// </summary>
    public virtual BaseMagicEntity ApplyAtGameEntity(GameEntity entity)
    {
        if (null == entity)
            return null;

        _target = entity;
        if (entity is FieldTileEntity)
            masterTileMediator = (FieldTileEntity)entity;

        Activate();

        return this;
    }
    /// <summary>
    /// Requires the shooter's currentTargetToShoot to be set. Any previous shoot effect is released
    /// first, so at most one is held in shootFX.
    /// </summary>
    public void OnShoot()
    {
		if (_entityFXSL != null && _entityFXSL.shootFX != null && !string.IsNullOrEmpty(_entityFXSL.shootFX.name))
		{
		    if (null != shootFX)
		    {
		        shootFX.Release();
		    }

		    shootFX = Library.instance.GetSessionFXObjectByName(_entityFXSL.shootFX.name.ToLower());

		    if (null != shootFX)
		    {
				shootFX.info.transform.position = _shooter.currentTargetToShoot.info.transform.position;
                shootFX.Activate();
				
				if (!string.IsNullOrEmpty(_entityFXSL.shootFX.name) && _entityFXSL.shootFX.duration != 0.0f)
				{
	                AutoDestroyer autoDestroyer = shootFX.AddAutoDestroyer();
	                autoDestroyer.InitWithGameManager();
	                autoDestroyer.SetDelay = _entityFXSL.shootFX.duration;
	                autoDestroyer.Run();
				}
		    }
		}
    }
	
    /// <summary>
    /// Does nothing when the entity is already inactive.
    /// </summary>
    public void RemoveMagic()
    {
        if (!isActive)
            return;

        if (null != _shooter)
        {
            _shooter.Deactivate();
        }

        ResetEntity();
    }

	public override void ResetEntity()
	{
		base.ResetEntity();
		
		ResetMagic();
	}

	/// <summary>
	/// Only affects whose Source is this entity's shooter are deactivated; other affects on the
	/// tile are left alone.
	/// </summary>
	public void ResetMagic()
	{
	    if (null != masterTileMediator)
        {
            if (masterTileMediator.Affects.Count > 0)
            {
                foreach (Affect affect in masterTileMediator.Affects)
                {
					if (affect.Source == shooter)
	                affect.Deactivate();
                }
            }

			masterTileMediator = null;
		}
		
	    if (null != spawnFX)
        {
            spawnFX.Release();
            spawnFX = null;
        }

        if (null != shooter)
        {
            shooter.ResetEntity();
        }
		
		Deactivate();
	}

    /// <summary>
    /// The game state arrives as the sender object and is cast to GameStates.
    /// </summary>
    private void GameStateHasChanged(object state, EventArgs e)
    {
        if ((GameStates)state == GameStates.Win || (GameStates)state == GameStates.Lose)
        {
			if (null != shootFX)
			{
				shootFX.Release();
			}
        }
    }		       
}
