/*
 * Stealth ability for the source enemy. When applied, it swaps every renderer material's shader to
 * a transparent one, sets the Invisible bit and calls LoseFocus on each ability of each affect on
 * the entity. WarmUp records the original _Color values. ApplyToModifier records the original
 * shaders in _normalShaders just before swapping. UnapplyFromModifier and DestroyAbilityFX restore
 * the shaders by material index and clear the bit; Unapply also restores colors. Enemies flagged
 * Antistealth get neither the base FX nor the shader swap. With the Attack trigger, only a
 * modifier whose Health value is zero or negative lets the apply go ahead.
 */
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.affecting.abilities
{
    /*
     * Ability Invisible
     */
    public class AbilityInvisible : Ability
    {
        private Shader _invisibleShader;      // Шэйдер невидимости.
        private Shader _normalShader;         // Дефолтный шэйдер.
        /// <summary>
        /// Original shaders, one per renderer material in the same order, so restoring by index
        /// puts each shader back on its own material.
        /// </summary>
        private List<Shader> _normalShaders;
        /// <summary>
        /// Original _Color values captured in WarmUp and written back by UnapplyFromModifier.
        /// </summary>
        public List<Color> defaultColors = null;

        public AbilityInvisible() 
            :base()
        {
            // Shader.Find returns null for a name it cannot resolve. A null transparent shader
            // skips the swap, and a null normal shader skips the restore.
            _invisibleShader = Shader.Find("Mobile/Transparent/Mobile Blended VertexLit");
            _normalShader = Shader.Find("Mobile/VertexLit Colored");
            if (_normalShaders == null)
            {
                _normalShaders = new List<Shader>();
            }
            else
            {
                _normalShaders.Clear();
            }

            if (defaultColors == null)
            {
                defaultColors = new List<Color>();
            }
            else
            {
                defaultColors.Clear();
                defaultColors.TrimExcess();
            }
        }

        public AbilityInvisible(AbilitySettingsSL settings) :
            base(settings)
        {
            _invisibleShader = Shader.Find("Mobile/Transparent/Mobile Blended VertexLit");
            _normalShader = Shader.Find("Mobile/VertexLit Colored");
            if (_normalShaders == null)
            {
                _normalShaders = new List<Shader>();
            }
            else
            {
                _normalShaders.Clear();
            }

            if (defaultColors == null)
            {
                defaultColors = new List<Color>();
            }
            else
            {
                defaultColors.Clear();
                defaultColors.TrimExcess();
            }
        }

        public override void WarmUp()
        {
            base.WarmUp();
            if (parentComponent != null && parentComponent.parentAffect != null)
            {
                BaseEnemyEntity entity = parentComponent.parentAffect.Source as BaseEnemyEntity;
                if (entity != null)
                {
                    if (defaultColors == null)
                    {
                        defaultColors = new List<Color>();
                    }
                    for (int i = 0; i < entity.info.renderer.materials.Length; ++i)
                    {
                        // Only materials that expose _Color contribute a color.
                        if (entity.info.renderer.materials[i].HasProperty("_Color"))
                        {
                            // Adding stops once the list holds one entry per material, so repeated
                            // WarmUp calls do not keep growing it.
                            if (defaultColors.Count != entity.info.renderer.materials.Length)
                            {
                                defaultColors.Add(entity.info.renderer.materials[i].GetColor("_Color"));
                            }
                        }
                    }
                }
            }
        }

        override protected void AddAbilityFX()
        {
            if (parentComponent != null && parentComponent.parentAffect != null)
            {
                BaseEnemyEntity entity = parentComponent.parentAffect.Source as BaseEnemyEntity;
                if (entity != null)
                {
                    // Antistealth enemies cannot become invisible, so they get no stealth visuals
                    // from the base class either.
                    if (FlagsHelper.IsSet(entity.enemyBitFlag, EnemyBitFlags.Antistealth) == false)
                    {
                        base.AddAbilityFX();
                    }
                    entity = null;
                }
            }
        }

        public override bool ApplyToModifier(ref com.fenbenix.td.affecting.modifiers.Modifier modifier, com.fenbenix.td.affecting.modifiers.Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (settings.trigger == AbilityTriggers.Attack) // Невидимость закончилась при атаке.
                {
                    // Under the Attack trigger, a modifier without Health, or with a positive
                    // Health value such as +5, ends the apply with false. A value such as -10
                    // continues.
                    if (modifier.HasModifierField(ModifierFieldTypes.Health) == false)
                    {
                        return false;
                    }
                    if (modifier.fields[ModifierFieldTypes.Health].modValue > 0.0f)
                    {
                        return false;
                    }
                }

                BaseEnemyEntity entity = parentComponent.parentAffect.Source as BaseEnemyEntity;
                if (entity != null)
                {
                    // Skipping enemies that are already Invisible keeps _normalShaders from being
                    // overwritten with the transparent shader on a second apply.
                    if (FlagsHelper.IsSet(entity.enemyBitFlag, EnemyBitFlags.Antistealth) == false &&
                        FlagsHelper.IsSet(entity.enemyBitFlag, EnemyBitFlags.Invisible) == false)
                    {
                        // A running color animation is reset before the shader swap.
                        if (entity.colorAnimatorComponent.IsRunning)
                        {
                            entity.colorAnimatorComponent.Reset();  // Останавливаем анимацию цвета врага.
                        }

                        if (_invisibleShader != null)
                        {
                            if (_normalShaders == null)
                            {
                                _normalShaders = new List<Shader>();
                            }
                            else
                            {
                                // The saved shaders are rebuilt from scratch on each swap, so
                                // their count matches the current material count.
                                _normalShaders.Clear();
                            }
                            for (int i = 0; i < entity.info.renderer.materials.Length; ++i)
                            {
                                _normalShaders.Add(entity.info.renderer.materials[i].shader);
                                entity.info.renderer.materials[i].shader = _invisibleShader;
                            }
                        }

                        if (FlagsHelper.IsSet(entity.enemyBitFlag, EnemyBitFlags.Invisible) == false)
                        {
                            //Skill Vanish для корректности применения интерактов всем юнитам
                            foreach (Affect af in entity.Affects)
                            {
                                // LoseFocus is called on every ability of every affect the entity
                                // carries, not only on this affect's abilities.
                                foreach (IAbility ab in af.abilityComponent.abilities)
                                {
                                    ab.LoseFocus();
                                }
                            }
                            // The Invisible bit is set last, after focus has been dropped.
                            entity.SetBitType(EnemyBitFlags.Invisible);

                        }

                    }
                    entity = null;
                }
            }
            // Returns false on every path, including after the enemy has become invisible.
            return false;
        }

        public override bool UnapplyFromModifier(ref Modifier modifier)
        {
            if (base.UnapplyFromModifier(ref modifier))
            {
                if (parentComponent != null && parentComponent.parentAffect != null && parentComponent.parentAffect.Source != null)
                {
                    BaseEnemyEntity entity = parentComponent.parentAffect.Source as BaseEnemyEntity;
                    if (entity != null)
                    {
                        if (FlagsHelper.IsSet(entity.enemyBitFlag, EnemyBitFlags.Invisible) == true)
                        {
                            entity.UnsetBitType(EnemyBitFlags.Invisible);
                        }

                        if (_normalShader != null)
                        {
                            // Materials beyond the saved shader count keep their current shader. A
                            // color is written back only when a captured color exists at the same
                            // index.
                            for (int i = 0; i < entity.info.renderer.materials.Length; ++i)
                            {
                                if (_normalShaders != null && _normalShaders.Count > i)
                                {
                                    entity.info.renderer.materials[i].shader = _normalShaders[i];     // Возвращаем основной шэйд. 
                                    if (entity.info.renderer.materials[i].HasProperty("_Color") 
                                        && defaultColors != null && defaultColors.Count > i)
                                    {
                                        entity.info.renderer.materials[i].SetColor("_Color", defaultColors[i]);
                                    }
                                }
                            }
                        }

                        entity.colorAnimatorComponent.Reset();  // Останавливаем анимацию цвета врага.
                        entity = null;
                    }

                }
                // Marks the ability as working again once the base unapply has succeeded.
                _isWorking = true;        // Указываем на работоспособность компонента.
                return true;
            }
            return false;
        }

        override protected void DestroyAbilityFX()
        {

            // An ability that never started has not changed any shaders, so there is nothing to
            // restore.
            if (_wasStarted == false)
            {
                return;
            }
            if (parentComponent != null && parentComponent.parentAffect != null && parentComponent.parentAffect.Source != null)
            {
                BaseEnemyEntity entity = parentComponent.parentAffect.Source as BaseEnemyEntity;
                if (entity != null)
                {
                    if (FlagsHelper.IsSet(entity.enemyBitFlag, EnemyBitFlags.Invisible) == true)
                    {
                        entity.UnsetBitType(EnemyBitFlags.Invisible);
                    }

                    if (_normalShader != null)
                    {
                        // This path restores shaders only; the captured colors are not reapplied
                        // here, unlike in UnapplyFromModifier.
                        for (int i = 0; i < (parentComponent.parentAffect.Source as BaseEnemyEntity).info.renderer.materials.Length; ++i)
                        {
                            if (_normalShaders != null && _normalShaders.Count > i )
                            {
                                entity.info.renderer.materials[i].shader = _normalShaders[i];   
                            }
                        }
                    }

                    entity.colorAnimatorComponent.Reset();
                    entity = null;
                }
            }
            base.DestroyAbilityFX();
        }
        public override void Deactivate()
        {
            // Deactivation only clears the Invisible bit; shaders and colors are restored by
            // UnapplyFromModifier or DestroyAbilityFX.
            if (parentComponent != null && parentComponent.parentAffect != null && parentComponent.parentAffect.Source != null)
            {
                BaseEnemyEntity enemy = parentComponent.parentAffect.Source as BaseEnemyEntity;
                if (enemy != null && FlagsHelper.IsSet(enemy.enemyBitFlag, EnemyBitFlags.Invisible) == true)
                {
                    enemy.UnsetBitType(EnemyBitFlags.Invisible);
                }
            }

            base.Deactivate();
        }
        
    }
}
