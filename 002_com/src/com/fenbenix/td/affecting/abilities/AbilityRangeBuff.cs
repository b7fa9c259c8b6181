/*
 * Gives a constant Buff to nearby path-walking enemies within settings.radius of the parent
 * affect, excluding totems and the affect's own source. The first trigger entry starts
 * AffectOthersCoroutine, which at the end of that frame buffs every tracked enemy that lacks a
 * Buff. Later entries are buffed directly from OnTriggerEnter. Each Buff is an open-ended
 * (duration -1) pooled AbilityBuff with this ability's healthPercent and fx. Leaving the radius,
 * or deactivating this ability, pings down the Buffs this owner applied.
 */
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using UnityEngine;

namespace com.fenbenix.td.affecting.abilities
{
    public class AbilityRangeBuff : Ability
    {

        /// <summary>
        /// Tracked enemies inside the radius; only path walkers that are not totems are added.
        /// </summary>
        List<BaseEnemyEntity> _enemiesToAffect;
        bool _startAffectingSplash;

        /// <summary>
        /// This constructor leaves _enemiesToAffect null; OnTriggerEnter and Deactivate create it
        /// when needed.
        /// </summary>
        public AbilityRangeBuff()
        {
        }

        public AbilityRangeBuff(AbilitySettingsSL settings)
            : base(settings)
        {
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();
        }


        public override void Start()
        {
            // A second Start while the ability is working returns early, so the collider is not
            // set up again.
            if (IsWorking)
                return;

            if (null != parentComponent && null != parentComponent.parentAffect)
            {
                if (parentComponent.parentAffect.info.gameObject && settings.radius > 0f)
                {
                    parentComponent.parentAffect.InitColliderWithRadiusAndDelegate(settings.radius, this);
                }
            }

            base.Start();
        }
        /// <summary>
        /// No effect visuals are added when the parent affect's destination is its own source.
        /// </summary>
        protected override void AddAbilityFX()
        {
            if (parentComponent.parentAffect.Destination == parentComponent.parentAffect.Source)
                return;

            base.AddAbilityFX();
        }
        IEnumerator AffectOthersCoroutine()
        {
            _startAffectingSplash = true;
            // Unity runs the coroutine up to this yield inside StartCoroutine, so the flag is
            // already set when OnTriggerEnter returns and later entries take the direct path.
            yield return new WaitForEndOfFrame();

            foreach (BaseEnemyEntity ge in _enemiesToAffect)
            {
                // The source enemy is skipped here as well. An enemy already holding a Buff from
                // any source is left alone, so direct-path entries are not buffed twice.
                if (ge.isAlive && ge.isActive && ge != parentComponent.parentAffect.Source && !ge.isTotem)
                {
                    Affect affectWithBuff = ge.GetAffectWithAbilityType(AbilityTypes.Buff);
                    if (null != affectWithBuff)
                    {
                        continue;
                    }
                    Affect newAffect = GameManager.Instance.affectsPool.GetFreeObject();
                    if (null != newAffect)
                    {
                        AbilitySettingsSL clonedSettings;
                        AbilitySL ablSl = new AbilitySL();
                        ablSl.settings = new AbilitySettingsSL();
                        ablSl.settings.abilityType = AbilityTypes.Buff;
                        // Duration -1 with a Constant trigger leaves the Buff running until
                        // OnTriggerExit or Deactivate pings down negative-duration Buffs.
                        ablSl.settings.durationSeconds = -1f;
                        ablSl.settings.trigger = AbilityTriggers.Constant;
                        ablSl.settings.healthPercent = settings.healthPercent;
                        ablSl.settings.fx =settings.fx;
                        clonedSettings = ablSl.settings;
                        AbilityBuff acc =  GameManager.Instance.AbilityPool.GetFreeObject(x => x.settings.abilityType == clonedSettings.abilityType,
                                                                                                    clonedSettings) as AbilityBuff;
                        acc.settings = clonedSettings;
                        acc.WaitForPingUp = true;
                        List<IAbility> newAbilities = new List<IAbility>();
                        newAbilities.Add(acc);
                        newAffect.InitializeAffect(new Modifier(), newAbilities, 1);                      
                        newAffect.Activate();
                        newAffect.ApplyToEntityBy(ge, parentComponent.Owner);
                    }
                }
            }
        }

        public void OnTriggerEnter(Collider collider)
        {
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            // When the owner is an Affect, that affect's source entering the radius is ignored.
            if (parentComponent.Owner is Affect && ge == ((Affect)parentComponent.Owner).Source)
                return;
            if (ge != null && !_enemiesToAffect.Contains(ge))
            {
                // Non-path walkers and totems are not tracked. The direct branch below requires
                // membership, so they are never buffed.
                if (ge.moveComponent is MoveByPathComponent && !ge.isTotem)
                    _enemiesToAffect.Add(ge);
                // The coroutine is started by the first entry of any enemy, tracked or not.
                if (!_startAffectingSplash)
                {
                    parentComponent.parentAffect.StartCoroutine(AffectOthersCoroutine());
                }
                else if (_enemiesToAffect.Contains(ge) && ge.isAlive && ge.isActive && null == ge.GetAffectWithAbilityType(AbilityTypes.Buff))
                {
                    Affect newAffect = GameManager.Instance.affectsPool.GetFreeObject();
                    if (null != newAffect)
                    {
                          AbilitySettingsSL clonedSettings;
                        AbilitySL ablSl = new AbilitySL();
                        ablSl.settings = new AbilitySettingsSL();
                        ablSl.settings.abilityType = AbilityTypes.Buff;
                        ablSl.settings.durationSeconds = -1f;
                        ablSl.settings.trigger = AbilityTriggers.Constant;
                        ablSl.settings.healthPercent = settings.healthPercent;
                        ablSl.settings.fx =settings.fx;
                        clonedSettings = ablSl.settings;
                        AbilityBuff acc = GameManager.Instance.AbilityPool.GetFreeObject(x => x.settings.abilityType == clonedSettings.abilityType,
                                                                                                    clonedSettings) as AbilityBuff;
                        acc.settings = clonedSettings;
                        acc.WaitForPingUp = true;
                        List<IAbility> newAbilities = new List<IAbility>();
                        newAbilities.Add(acc);
                        newAffect.InitializeAffect(new Modifier(), newAbilities, 1);
                        newAffect.Activate();

                        newAffect.ApplyToEntityBy(ge, parentComponent.Owner);
                    }
                }
            }
        }

        public void OnTriggerExit(Collider collider)
        {
            BaseEnemyEntity ge = collider.transform.GetComponent<BaseEnemyEntity>();
            // Uses GetAffectWithAbilityType, not the started variant, and pings down only an
            // open-ended Buff whose Source is this owner.
            if (ge != null)
            {
                if (_enemiesToAffect.Contains(ge))
                    _enemiesToAffect.Remove(ge);

                Affect aff = ge.GetAffectWithAbilityType(AbilityTypes.Buff);
                if (null != aff && aff.Source == parentComponent.Owner)
                {
                    IAbility ab = aff.abilityComponent.GetAbilityWithType(AbilityTypes.Buff);
                    if (ab.settings.durationSeconds < 0f)
                    {
                        ab.PingDown(true);
                        ab.parentComponent.AbilityPingDownHandler(ab, System.EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Pings down every tracked enemy's open-ended Buff from this owner, without checking
        /// whether the enemy is alive. It then empties or creates the list before the base
        /// deactivation.
        /// </summary>
        public override void Deactivate()
        {
            if (_enemiesToAffect != null)
                foreach (var ge in _enemiesToAffect)
                {
                    if (null != ge)
                    {
                        Affect aff = ge.GetAffectWithAbilityType(AbilityTypes.Buff);
                        if (aff != null && aff.Source == parentComponent.Owner)
                        {
                            IAbility ab = aff.abilityComponent.GetAbilityWithType(AbilityTypes.Buff);
                            if (ab.settings.durationSeconds < 0f)
                            {
                                ab.PingDown(true);
                                ab.parentComponent.AbilityPingDownHandler(ab, System.EventArgs.Empty);
                            }
                        }
                    }
                }
            if (_enemiesToAffect == null)
                _enemiesToAffect = new List<BaseEnemyEntity>();
            else
                _enemiesToAffect.Clear();
            base.Deactivate();
        }
    }
}
