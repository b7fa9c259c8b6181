/*
 * Spreads a share of a hit's health change to the enemies around the target. ApplyToModifier
 * builds _splashModifier from the hit's Health field, adding any ShakeCamera field and the damage
 * modifier. Start attaches a trigger collider of settings.radius to the parent affect, with this
 * object as its delegate. OnTriggerEnter records each new enemy other than the main target and
 * applies a pooled Affect carrying _splashModifier to it at once, and OnTriggerExit drops enemies
 * that leave. On Deactivate, unless WaitForPingDown is set, each listed enemy the firing shooter
 * can target gets another pooled Affect, and Reset clears the list and the first-contact flag.
 */
namespace com.fenbenix.td.affecting.abilities
{
using System;
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

public class AbilitySplash : Ability, ITriggerDelegate
{

	private bool _triggerStayDone=false;
	/// <summary>
	/// Built on each successful apply from the hit and shared by every splash target until the next
	/// apply replaces it.
	/// </summary>
	private Modifier _splashModifier;
	/// <summary>
	/// Set by the first enemy that enters the trigger; after that the collider radius is updated no
	/// more until Reset.
	/// </summary>
	private bool _startAffectingSplash = false;
	/// <summary>
	/// Enemies currently inside the trigger, excluding the main target; the Contains check keeps
	/// each enemy in the list at most once.
	/// </summary>
	private List<BaseEnemyEntity> _enemiesToAffect;


	public AbilitySplash()
	{
		if(_enemiesToAffect == null)
			_enemiesToAffect = new List<BaseEnemyEntity>();
		else
			_enemiesToAffect.Clear();
	}
	
	public AbilitySplash(AbilitySettingsSL settings) : base(settings)
	{
		if(_enemiesToAffect == null)
			_enemiesToAffect = new List<BaseEnemyEntity>();
		else
			_enemiesToAffect.Clear();
	}

	public override bool IsVirable {get {return true;}}
	/// <summary>
	/// A fixed factor of 2.5, whatever the modifier.
	/// </summary>
	public override float GetAbilityMultiplierDPS(Modifier modifier)	 { return 2.5f; }
	override public float GetAbilityFirstValue(Modifier modifier)    { return settings.healthPercent; }
	override public float GetAbilitySecondValue(Modifier modifier)    { return settings.radius; }

	override public void Reset () {
		base.Reset ();
		_startAffectingSplash = false;
		if(_enemiesToAffect == null)
			_enemiesToAffect = new List<BaseEnemyEntity>();
		else
			_enemiesToAffect.Clear();
	}


	override public void Start () {
		base.Start();
		if(null != parentComponent && null != parentComponent.parentAffect){
			// The collider is created only when the affect has a game object and the radius is
			// positive.
			if(parentComponent.parentAffect.info.gameObject && settings.radius > 0)
				parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
		}
	}
	override public void Deactivate () {
		// When WaitForPingDown is set, the splash is skipped; base.Deactivate runs in either case.
		if(!WaitForPingDown)
		{
			// The shooter is the source itself or, for magic shooters, possibly the source of a
			// source Affect; its enemy-type filter limits who is splashed.
			BaseShooter turret = parentComponent.parentAffect.Source as BaseShooter;
			BaseMagicShooter magicTurret = null;
			if(null == turret)
			{
				if(parentComponent.parentAffect.Source is Affect)
					magicTurret = ((Affect)parentComponent.parentAffect.Source).Source as BaseMagicShooter;
				else
					magicTurret = parentComponent.parentAffect.Source as BaseMagicShooter;
			}
			foreach(GameEntity ge in _enemiesToAffect)
			{
				BaseEnemyEntity enemy = (BaseEnemyEntity)ge;
				// Dead, inactive and main-target enemies are skipped.
				if(enemy.isAlive && enemy.isActive && parentComponent.parentAffect.Destination != enemy)
				{
					if(null != turret && !turret.AbleShootToEnemyType(enemy))
						continue;
					if(null != magicTurret && !magicTurret.AbleShootToEnemyType(enemy))
						continue;
					Affect newAffect=GameManager.Instance.affectsPool.GetFreeObject();
					if(null != newAffect && null != _splashModifier)
					{
						// Strips camera shake from the shared modifier itself, so later uses of
						// _splashModifier lack it too.
						_splashModifier.RemoveField(ModifierFieldTypes.ShakeCamera);
						newAffect.InitializeAffect(_splashModifier, new List<IAbility>(),1);
						newAffect.Activate();
						newAffect.ApplyToEntityBy(enemy,parentComponent.Owner);
					}else
						GameManager.Instance.affectsPool.ReleaseObject(newAffect);
				}
			}
		}
		base.Deactivate();
	}

	public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	{
		if(base.ApplyToModifier(ref modifier,damageModifier))
		{

			// Needs a nonzero percent and a positive radius; otherwise false is returned.
			if(settings.healthPercent!=0 &&settings.radius>0)
			{
				// Without a Health field no new splash modifier is built, yet true is still
				// returned and the previous _splashModifier stays.
				if(modifier.HasModifierField(ModifierFieldTypes.Health))
				{

					Modifier splashModifier=new Modifier();

					ModifierField field=new ModifierField();
					field.isApplyToDefault=false;
					field.valueType.type=ModifierValueTypes.isRealValue;
					field.modType=ModifierFieldTypes.Health;
					// A share of the hit, so health drops. Example: base health change -100 with
					// healthPercent 30 gives -100 * 30 * 0.01 = -30.
					field.modValue= (modifier.fields[ModifierFieldTypes.Health].defaultValue* settings.healthPercent)*0.01f;
					field.defaultValue = field.modValue;
					field.applyType=ModifierApplyTypes.Additive;
					splashModifier.AddField(field);
					if(modifier.HasModifierField(ModifierFieldTypes.ShakeCamera))
						splashModifier.AddField(modifier.GetFieldByType(ModifierFieldTypes.ShakeCamera));
					_splashModifier=splashModifier;

					// The damage modifier is merged in through Modifier's + operator.
					if(null != damageModifier)
						_splashModifier += damageModifier;
				}
			return true;
			}
		}
		return false;
	}

	public void OnTriggerEnter(Collider collider)
	{
		BaseEnemyEntity enemy=collider.transform.GetComponent<BaseEnemyEntity>();

		// New enemies are recorded only while the list exists and parentComponent and its affect
		// are set; the main target is excluded.
		if(enemy!=null && _enemiesToAffect != null && !_enemiesToAffect.Contains(enemy) && null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Destination != enemy)
		{
			_enemiesToAffect.Add(enemy);
			ApplyOnTarget(enemy);
			if(!_startAffectingSplash)
			{
				_startAffectingSplash = true;
				// Only the first new enemy triggers this radius update.
				parentComponent.parentAffect.UpdateColliderWithRadius(settings.radius);
			}
		}
	}

	void ApplyOnTarget(BaseEnemyEntity ge)
	{
		// Uses the same target checks as Deactivate, but tests the shooter's EnemyBitFlags
		// directly with FlagsHelper.IsSet.
		if(ge.isAlive && ge.isActive && parentComponent.parentAffect.Destination != ge)
		{
			BaseShooter turret = parentComponent.parentAffect.Source as BaseShooter;
			BaseMagicShooter magicTurret = null;
			if(null == turret)
			{
				if(parentComponent.parentAffect.Source is Affect)
					magicTurret = ((Affect)parentComponent.parentAffect.Source).Source as BaseMagicShooter;
				else
					magicTurret = parentComponent.parentAffect.Source as BaseMagicShooter;
			}
			if(null != turret && !FlagsHelper.IsSet(turret.EnemyBitFlags, ge.enemyBitFlag))
				return;
			if(null != magicTurret && !FlagsHelper.IsSet(magicTurret.EnemyBitFlags, ge.enemyBitFlag))
				return;
			Affect newAffect=GameManager.Instance.affectsPool.GetFreeObject();
			if(null != newAffect)
			{
				newAffect.InitializeAffect(_splashModifier, new List<IAbility>(),1);
				newAffect.Activate();
				newAffect.ApplyToEntityBy(ge,parentComponent.Owner);
			}
		}
		
	}

	public void OnTriggerExit(Collider collider)
	{
		BaseEnemyEntity enemy=collider.transform.GetComponent<BaseEnemyEntity>();
		
		if(enemy!=null && _enemiesToAffect.Contains(enemy))
		{
			_enemiesToAffect.Remove(enemy);
		}
		
	}

}
}
