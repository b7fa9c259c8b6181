/*
 * Runs a magic zone: a strike on the chosen target, followed by a trigger area that applies this
 * shooter's effect to enemies while they are inside it. Applying a FireRange modifier creates a
 * tall trigger capsule. The FireRate field is read as the zone's lifetime in seconds, counted only
 * during play, after which the parent magic is removed. Enemies that enter are tracked and given
 * an affect, which is taken off again when they leave or when the shooter deactivates. A strike
 * that comes outside the play state is held until the game state changes to play.
 */
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.firing;
using UnityEngine;
using System.Linq;
using com.fenbenix.td.utils;

public class ZoneMagicShooter : BaseMagicShooter
{
	/// <summary>
	/// Enemies currently inside the zone and subscribed to its handlers; each appears once, since
	/// entering adds only an enemy not already listed.
	/// </summary>
	protected List<BaseEnemyEntity>					_enemiesToShoot;
	public List<BaseEnemyEntity> enemiesToShoot { get { return _enemiesToShoot;}}

	/// <summary>
	/// Zone lifetime in seconds, taken from the FireRate field; 0 or less means Update never
	/// removes the magic.
	/// </summary>
	protected float					_lifeTime;
	protected float					_liveTimer;
	/// <summary>
	/// Affect created by the strike, kept so Deactivate can end it.
	/// </summary>
	protected Affect				_shooterAffect;
	/// <summary>
	/// Strike target held back until the game state returns to play.
	/// </summary>
	protected GameEntity			_hitTarget;


	public override void Awake()
	{
		base.Awake();
		_enemiesToShoot = new List<BaseEnemyEntity>();
		// Unsubscribed again in OnDestroy.
		GameManager.Instance.onStateChanged += GameStateHasChanged;
	}

	public override void Activate()
	{
		base.Activate();
		if (null != _currentTargetToShoot)
		{
			Shoot(_currentTargetToShoot);
		}

		StartCoroutine(ColliderUpdateCoroutine());
	}


	public override void ResetEntity()
	{
		base.ResetEntity();

		if (_enemiesToShoot == null) { _enemiesToShoot = new List<BaseEnemyEntity>(); }
		else { _enemiesToShoot.Clear(); }
		_liveTimer = 0.0f;
	}
	#region MODIFIER_METHODS
	protected override void onModifierApplied(Modifier modifierToApply)
	{
		base.onModifierApplied(modifierToApply);

		if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRate))
		{
			// For example, FireRate 5 makes the zone last for 5 seconds of play time.
			_lifeTime = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate).modValue;
		}

		if (modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
		{
			// A capsule is set up only when there is no collider yet. It is a trigger centered on
			// the shooter with radius FireRange and height 1000, so FireRange 30 gives radius 30.
			if (info.collider == null)
			{
				CapsuleCollider col = info.gameObject.GetComponent<CapsuleCollider>();
				if (null == col)
				{
					col = info.gameObject.AddComponent<CapsuleCollider>();
				}
				col.isTrigger = true;
				col.center = Vector3.zero;
				col.radius = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange).modValue;
				col.height = 1000.0f;
			}
		}
	}
	#endregion

	#region MODIFIER_SHOOTER_METHODS

	void GameStateHasChanged(object state, System.EventArgs e)
	{
		// Delivers a strike that Shoot held back, in the same steps Shoot takes during play.
		if ((int)state == (int)GameStates.Play) {
			if (null != _hitTarget)
			{
				OnHit(_hitTarget);
				parentEntity.info.transform.position = _hitTarget.info.transform.position;
				info.transform.rotation = Quaternion.identity;
				parentEntity.OnShoot();
				_hitTarget = null;
			}
		}
	}

	public override void ShootAlgorithm(IShootable  bullet)
	{}

	public override bool Shoot(GameEntity target)
	{
		if (this._geEntitySL != null && this._geEntitySL.sfx != null) {
			foreach (GameEntitySFXSL sfx in this._geEntitySL.sfx) {
				if (sfx.eventName.Equals ("attack")) {
					sfx.relativeVolume = 0.6f;
					AudioManager.Instance.PlayEvent (sfx, target.info.gameObject.transform);
					break;
				}
			}
		}

		// Outside play the strike is only stored in _hitTarget; the sound still plays immediately
		// and the call returns true either way.
		if (GameManager.Instance.currentGameState == GameStates.Play) {
			OnHit (target);
			parentEntity.info.transform.position = target.info.transform.position;
			info.transform.rotation = Quaternion.identity;
			parentEntity.OnShoot ();
		} else {
			_hitTarget = target;
		}

		return true;
	}

	public override void OnHit(GameEntity target)
	{
		// Strikes only when the current modifier has a FireRange field.
		if (null != target && modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.FireRange))
		{
			_shooterAffect = GameManager.Instance.affectsPool.GetFreeObject();
			if (null != _shooterAffect)
			{
				// The strike affect itself carries modifiers only.
				_shooterAffect.InitializeAffect(modifierComponent.Clone(), null, 1);
				_shooterAffect.Activate();
				_shooterAffect.ApplyToEntityBy(target, this);
			}
		}
	}

	public override void Update()
	{
		if (!isActive) { return; }
		if (GameManager.Instance.currentGameState != GameStates.Play) { return; }
		if (_lifeTime <= 0.0f) { return; }

		_liveTimer += Time.deltaTime;
		// The parent magic is removed once lifeTime seconds of play have passed; with 5 seconds at
		// 60 frames a second, that takes about 300 frames.
		if (_liveTimer >= _lifeTime)
		{
			parentEntity.RemoveMagic();
		}
	}
	#endregion

	#region COLLIDER_METHODS

	public override void OnTriggerEnter(Collider collider)
	{
		base.OnTriggerEnter(collider);
		BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
		// The affect is applied on every entry, but each enemy is listed and subscribed only once.
		if (null != enemy && enemy.isAlive && AbleShootToEnemyType(enemy))
		{

			ApplyOnTarget(enemy);
			if (!_enemiesToShoot.Contains(enemy))
			{
				_enemiesToShoot.Add(enemy);
				enemy.onAffectDeactivated += OnAffectDeactivated;
				enemy.onDeactivated += OnEnemyDeactivated;
			}
		}
	}

	private void ApplyOnTarget(BaseEnemyEntity target)
	{
		if (target == null) { return; }
		if (target.isAlive && target.isActive)
		{
			
			// Requires the enemy's type flag to be set in the shooter's accumulated flags.
			if (!FlagsHelper.IsSet(EnemyBitFlags, target.enemyBitFlag))
			{
				return;
			}
			Affect affect = GameManager.Instance.affectsPool.GetFreeObject();
			if (null != affect)
			{
				// The zone affect uses a copy of the current modifier without its ShakeCamera
				// field, with this shooter as the source.
				affect.InitializeAffect(modifierComponent.currentModifier.DeepCopyExcludeType(ModifierFieldTypes.ShakeCamera), abilityComponent.Clone(), 1);
				affect.Activate();
				affect.ApplyToEntityBy(target, this);
			}
		}
	}
	private void UnapplyFromTarget(BaseEnemyEntity target)
	{
		if (target == null) { return; }

		// Uses the first ability's type as the key; callers reach this only when the shooter has
		// abilities.
		Affect affect = target.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
		if (null != affect && affect.Source == this)
		{
			var ab = affect.abilityComponent.GetAbilityWithType(abilityComponent.abilities[0].AbilityType);
			// Only abilities with a negative duration are ended here; timed ones are left to run
			// out.
			if (ab.settings.durationSeconds < 0)
			{
				ab.PingDown(true);
				ab.parentComponent.AbilityPingDownHandler(ab, new System.EventArgs());
			}
		}
	}

	private IEnumerator ApplyOnTargetCoroutine(BaseEnemyEntity target)
	{
		// Waits one frame before applying the affect.
		yield return null;
		ApplyOnTarget(target);
	}

	public override void OnTriggerExit(Collider collider)
	{
		base.OnTriggerExit(collider);
		BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
		// With abilities the matching ability is ended; without abilities, the shooter's current
		// modifier is taken off the enemy directly.
		if (null != enemy && enemy.isAlive && AbleShootToEnemyType(enemy) && null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
		{
			if (abilityComponent.HasAbilities())
			{
				UnapplyFromTarget(enemy);
			}
			else
			{
				enemy.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
			}
		}
		if (null != enemy)
		{
			// The affect handler is dropped for every exiting enemy; the onDeactivated handler
			// stays until the enemy itself deactivates.
			enemy.onAffectDeactivated -= OnAffectDeactivated;
		}
		_enemiesToShoot.Remove(enemy);
	}

	private void OnAffectDeactivated(object sender, System.EventArgs e)
	{
		var aff = sender as Affect;
		// Ignores the end of this shooter's own affects.
		if (aff.Source == this) { return; }

		BaseEnemyEntity target = aff.Destination as BaseEnemyEntity;

		if (abilityComponent.abilities.Count > 0)
		{
			var ab = ((Affect) sender).abilityComponent.GetAbilityWithType(this.abilityComponent.abilities[0].AbilityType);
			// With abilities, an ended affect triggers the reapply only if its matching ability
			// had started and was not replaced.
			if (ab == null || !ab.wasStarted || ab.wasReplaced)
			{
				return;
			}
		}

		if (null != target)
		{
			// The enemy is still tracked by the zone, so it gets the zone's effect again one frame
			// later.
			StartCoroutine(ApplyOnTargetCoroutine(target));
		}
	}

	void OnDestroy()
	{
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
		}
	}

	public override void Deactivate()
	{
		// Cancels pending reapply coroutines, then takes the effect off each tracked enemy the
		// same way OnTriggerExit does.
		StopAllCoroutines();
		foreach (BaseEnemyEntity target in _enemiesToShoot)
		{
			if (null != target && target.isAlive && AbleShootToEnemyType(target) && null != target.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
			{
				if (abilityComponent.HasAbilities())
				{
					Affect affect = target.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
					if (null != affect && affect.Source == this)
					{
						var ab = affect.abilityComponent.GetAbilityWithType(abilityComponent.abilities[0].AbilityType);
						if (ab.settings.durationSeconds < 0)
						{
							ab.PingDown(true);
							ab.parentComponent.AbilityPingDownHandler(ab, new System.EventArgs());
						}
					}
				}
				else
				{
					target.modifierComponent.UnapplyModifier(modifierComponent.currentModifier);
				}
			}

			target.onAffectDeactivated -= OnAffectDeactivated;

		}

		if (_enemiesToShoot == null) { _enemiesToShoot = new List<BaseEnemyEntity>(); }
		else { _enemiesToShoot.Clear(); }

		if (null != _shooterAffect) { _shooterAffect.Deactivate(); }

		_hitTarget = null;

		// Runs before base.Deactivate, which deactivates the parent entity.
		if (null != parentEntity.shootFX) { parentEntity.shootFX.Release(); }

		base.Deactivate();
	}

	private void OnEnemyDeactivated(object sender, System.EventArgs e)
	{
		// Detaches both handlers when a tracked enemy deactivates; the enemy stays in the list
		// here.
		var enemy = sender as BaseEnemyEntity;
		enemy.onAffectDeactivated -= OnAffectDeactivated;
		enemy.onDeactivated -= OnEnemyDeactivated;
	}

	#endregion
}
