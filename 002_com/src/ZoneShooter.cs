/*
 * A turret that affects every enemy inside its trigger zone instead of firing bullets. It applies
 * the first ability in abilityComponent through OnHit to tracked enemies, skipping any enemy that
 * already carries an affect of that ability type sourced from this turret, so the effect is never
 * stacked. When an enemy enters, the turret subscribes to its events so the ability can be put
 * back after an affect deactivates or an Invisible ability pings down. On exit or turret
 * deactivation, abilities with no time limit are pinged down or the modifier is unapplied, and the
 * handlers are removed.
 */
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.firing;
using UnityEngine;
using System;

public class ZoneShooter : BaseShooter
{
    /// <summary>
    /// Empty: the effect comes from OnHit in Shoot and the trigger handlers, not from bullets.
    /// </summary>
    public override void ShootAlgorithm(IShootable bullet)
    {
    }

    /// <summary>
    /// Removes this turret's current modifier from every tracked enemy before the base handling
    /// runs.
    /// </summary>
    protected override void onAllModifiersUnapplied()
    {
        foreach (var enemy in _enemiesToShoot)
        {
            ModifierComponent modifierComponent = enemy.LookupComponentByType<ModifierComponent>();
            if (null != modifierComponent)
            {
                modifierComponent.UnapplyModifier(this.modifierComponent.currentModifier);
            }
        }
        base.onAllModifiersUnapplied();
    }

    /// <summary>
    /// Each call re-applies the ability to every enemy in range that lacks this turret's affect;
    /// enemies already holding it are skipped.
    /// </summary>
    public override bool Shoot(BaseEnemyEntity target)
    {
        for (var i = 0; i < _enemiesToShoot.Count; i++)
        {
            BaseEnemyEntity e = _enemiesToShoot[i];
            if (null != e && e.isAlive && e.isActive && AbleShootToEnemyType(e) && abilityComponent.HasAbilities())
            {
                // Only abilities[0] is checked, and only an affect whose Source is this turret
                // counts; the same ability type from another source does not block the hit.
                var afct = e.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                if((null != afct) && (afct.Source == this))
                {
                    continue;
                }
                else
                {
                    OnHit(e);
				}
            }
        }
        // The base Shoot still runs with the given target after the zone sweep.
        return base.Shoot(target);
    }
    /// <summary>
    /// When an affect on an enemy ends, the ability is reapplied unless the enemy already holds
    /// this turret's affect, or the sender's ability of that type is missing, never started or was
    /// replaced.
    /// </summary>
    void OnAffectDeactivated(object sender, EventArgs e)
    {
        if ((sender as Affect) == null)
        {
            return;
        }
        BaseEnemyEntity target = (sender as Affect).Destination as BaseEnemyEntity;
        if (this.abilityComponent.HasAbilities())
        {
            if (null != target)
            {
                var afct = target.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                if ((null != afct) && (afct.Source == this))
                    return;
            }
            var ability = (sender as Affect).abilityComponent.GetAbilityWithType(this.abilityComponent.abilities[0].AbilityType);
            if((null == ability)||(ability.wasStarted == false)||(ability.wasReplaced))
                return;
        }
        if (null != target)
        {
            // Waits one frame, then rechecks every condition, because the enemy may have died or
            // left the zone in the meantime.
            StartCoroutine(ApplyOnTargetCoroutine(target));
        }
    }

    /// <summary>
    /// Only an Invisible ability pinging down triggers an immediate reapplication, aimed at the
    /// destination of the affect that owns it.
    /// </summary>
    void OnAbilityOnAffectPingDown(object sender, EventArgs e)
    {
        var ability = sender as IAbility;
        if (ability!=null)
        {
	        if((ability.AbilityType == AbilityTypes.Invisible)&&(ability.parentComponent!= null)&&(ability.parentComponent.parentAffect != null))
			{
	            BaseEnemyEntity target = ability.parentComponent.parentAffect.Destination as BaseEnemyEntity;
	            if (null != target)
	            {
	                ApplyOnTarget(target);
	            }
			}
        }
    }

    /// <summary>
    /// Same guard as the coroutine: the target must be alive, active, of a shootable type and still
    /// tracked, and must not already hold this turret's affect.
    /// </summary>
    private void ApplyOnTarget(BaseEnemyEntity target)
    {
        if (null != target && target.isAlive && target.isActive && AbleShootToEnemyType(target) &&
        _enemiesToShoot.Contains(target))
        {
            if (this.abilityComponent.HasAbilities())
            {
                var afct = target.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                if ((null != afct) && (afct.Source == this))
                    return;
                OnHit(target);
            }
        }
    }

    private IEnumerator ApplyOnTargetCoroutine(BaseEnemyEntity target)
    {
        yield return null;

        if (null != target && target.isAlive && target.isActive && AbleShootToEnemyType(target) &&
        _enemiesToShoot.Contains(target))
        {
            if (this.abilityComponent.HasAbilities())
            {
                var afct = target.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                if ((null != afct) && (afct.Source == this))
                    yield break;
                OnHit(target);
            }
        }
    }

    public override void OnTriggerEnter(Collider collider)
    {
        base.OnTriggerEnter(collider);
        BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
        // Only enemies that are tracked in _enemiesToShoot after the base handling get processed.
        if (null != enemy && enemy.isAlive && _enemiesToShoot.Contains(enemy))
        {
            // The ping-down handler is attached to every tracked enemy; the deactivation handlers
            // are attached only when the hit is actually applied here.
            enemy.onAbilityOnAffectPingDown += OnAbilityOnAffectPingDown;
            if (AbleShootToEnemyType(enemy) && this.abilityComponent.HasAbilities())
            {
                var afct = enemy.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                if ((null != afct) && (afct.Source == this))
                {
                    return;
                }
                else
                {
                    OnHit(enemy);
                    enemy.onAffectDeactivated += OnAffectDeactivated;//apply ability on target again if   ability  is changable and was unapplied
                    enemy.onDeactivated += OnEnemyDeactivated;
                }
            }
        }
    }

    public override void OnTriggerExit(Collider collider)
    {
        base.OnTriggerExit(collider);
        BaseEnemyEntity enemy = collider.transform.GetComponent<BaseEnemyEntity>();
        if (null != enemy && enemy.isAlive)
        {
            if (null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
            {
              
                if (this.abilityComponent.HasAbilities())
                {
                    Affect afct = enemy.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                    if ((null != afct) && (afct.Source == this))
                    {
                        var a = afct.abilityComponent.GetAbilityWithType(abilityComponent.abilities[0].AbilityType);
                        // A negative durationSeconds marks an ability with no time limit, so it is
                        // pinged down and its parent component notified; timed abilities are left
                        // to run out.
                        if(a.settings.durationSeconds<0f)
                        {
                            a.PingDown(true);
                            a.parentComponent.AbilityPingDownHandler(a,EventArgs.Empty);
                        }
                    }
                }
                else
                {
                    enemy.modifierComponent.UnapplyModifier(this.modifierComponent.currentModifier);
                }
            }
            // The onDeactivated subscription is left in place here and is removed by
            // OnEnemyDeactivated.
            enemy.onAffectDeactivated -= OnAffectDeactivated;
            enemy.onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
        }
    }

    public override void Deactivate()
    {
        // Same release steps as OnTriggerExit for every tracked enemy, but the handlers are
        // removed from every enemy in the list, whether or not it passed the checks.
        foreach (var enemy in _enemiesToShoot)
        {

            if (null != enemy && enemy.isAlive && AbleShootToEnemyType(enemy))
            {
                if (null != enemy.modifierComponent && null != modifierComponent && null != modifierComponent.currentModifier)
                {
                    if (this.abilityComponent.HasAbilities())
                    {
                        Affect afct = enemy.GetAffectWithAbilityType(abilityComponent.abilities[0].AbilityType);
                        if ((null != afct) && (afct.Source == this))
                        {
                            var a = afct.abilityComponent.GetAbilityWithType(abilityComponent.abilities[0].AbilityType);
                            if(a.settings.durationSeconds<0f)
                            {
                                a.PingDown(true);
                                a.parentComponent.AbilityPingDownHandler(a,EventArgs.Empty);
                            }
                        }
                    }
                    else
                    {
                        enemy.modifierComponent.UnapplyModifier(this.modifierComponent.currentModifier);
                    }
                }
            }
            enemy.onAffectDeactivated -= OnAffectDeactivated;
            enemy.onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
        }
        base.Deactivate();
    }

    /// <summary>
    /// Drops all three subscriptions once an enemy deactivates, so later events from it no longer
    /// reach this turret.
    /// </summary>
    private void OnEnemyDeactivated(object sender, EventArgs e)
    {
        BaseEnemyEntity enemy = sender as BaseEnemyEntity;
        enemy.onAffectDeactivated -= OnAffectDeactivated;
        enemy.onAbilityOnAffectPingDown -= OnAbilityOnAffectPingDown;
        enemy.onDeactivated -= OnEnemyDeactivated;
    }
}
