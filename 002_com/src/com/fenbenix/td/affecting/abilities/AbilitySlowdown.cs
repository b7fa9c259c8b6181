/*
 * Slows an enemy by a percentage of its base speed and tints its materials while the slowdown
 * lasts. ApplyToModifier reads the target's default Speed from its ModifierComponent, stores speed
 * * speedPercent / 100 in _abilitySpeed and adds that delta to the modifier's Speed field.
 * UnapplyFromModifier adds the same stored delta to the unapply modifier and puts the saved colors
 * back. AddAbilityFX saves each material's "_Color" into defaultColors before painting it with
 * Constants.SLOWDOWN_COLOR, and DestroyAbilityFX restores them by index when the ability was
 * started. Both the saved colors and _abilitySpeed live on the instance, so they hold meaningful
 * values only after an apply has run.
 */
namespace com.fenbenix.td.affecting.abilities
{
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

public class AbilitySlowdown : Ability
{
	/// <summary>
	/// Delta computed by the last ApplyToModifier; UnapplyFromModifier reuses it, so it must still
	/// hold the value from the matching apply.
	/// </summary>
	private float _abilitySpeed=0;
	/// <summary>
	/// Original "_Color" values of the target's materials, in the order they were met; they are
	/// restored by index.
	/// </summary>
	public List<Color> defaultColors;

	public AbilitySlowdown()
	{
	}

	public AbilitySlowdown(AbilitySettingsSL settings) : base(settings)
	{
		// Gives each instance built from settings an empty list; the parameterless constructor
		// leaves it null, and AddAbilityFX creates it in that case.
		if(defaultColors == null)
			defaultColors = new List<Color>();
		else 
		{
			defaultColors.Clear();
			defaultColors.TrimExcess();
		}
	}

	public float abilitySpeed { get { return _abilitySpeed; } }

	/// <summary>
	/// First value is the raw speed percent and second the duration in seconds, both taken straight
	/// from settings.
	/// </summary>
	override public float GetAbilityFirstValue(Modifier modifier)	{ return settings.speedPercent; }
	override public float GetAbilitySecondValue(Modifier modifier)	{ return settings.durationSeconds; }

	override protected void AddAbilityFX() {
		base.AddAbilityFX();
		if(null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Destination != null)	{
			BaseEnemyEntity e = parentComponent.parentAffect.Destination as BaseEnemyEntity; 
			if(null != e) {
				if(null != e.info.renderer) {
					if(e.info.renderer.materials != null)
					{
						if(defaultColors == null)
							defaultColors = new List<Color>();
						for(int i=0;i<e.info.renderer.materials.Length;i++)
						{
							// Only materials that expose "_Color" are saved and tinted.
							if(e.info.renderer.materials[i].HasProperty("_Color")) {
								// Appends only while the list's count differs from the material
								// count, so once it holds one entry per material, later calls just
								// repaint.
								if(defaultColors.Count != e.info.renderer.materials.Length)
									defaultColors.Add(e.info.renderer.materials[i].GetColor("_Color"));
								e.info.renderer.materials[i].SetColor("_Color", Constants.SLOWDOWN_COLOR);
							}
						}
					}
				}
			}
		}
	}

	override public bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	{
	if(base.ApplyToModifier(ref modifier,damageModifier))
		{
			ModifierComponent comp=(ModifierComponent)parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();

			// If the target's current modifier has no Speed field, nothing is applied and false is
			// returned.
			if(null!=comp.currentModifier &&comp.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
			{
				float speed=comp.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).defaultValue;

				if(settings.speedPercent!=0)
				{
					// Example: default speed 4 and speedPercent -50 give 4 * -50 * 0.01 = -2; the
					// sign of speedPercent sets the direction of the change.
					_abilitySpeed=speed*settings.speedPercent*0.01f;

					if(modifier.HasModifierField(ModifierFieldTypes.Speed)){

						modifier.fields[ModifierFieldTypes.Speed].modValue+=_abilitySpeed;

					}else
					{
						// When the modifier has no Speed field yet, an additive field carrying
						// only the delta is created.
						ModifierField field=new ModifierField();
						field.isApplyToDefault=false;
						field.valueType.type=ModifierValueTypes.isRealValue;
						field.modType=ModifierFieldTypes.Speed;
						field.modValue=_abilitySpeed;
						field.applyType=ModifierApplyTypes.Additive;
						modifier.fields.Add(field.modType,field);
					}

					// True only when a nonzero percent produced a delta; every other path falls
					// through to false.
					return true;
				}
			}

		}
		return false;
	}

	override public  bool UnapplyFromModifier(ref Modifier modifier)
	{
		if(base.UnapplyFromModifier(ref modifier))
		{
			// Mirrors the apply check, so a zero percent touches neither speed nor colors, yet the
			// method still returns true.
			if(settings.speedPercent!=0)
			{
				if(modifier.HasModifierField(ModifierFieldTypes.Speed))
				{

					// On unapply the stored delta is added to the Speed already collected for removal.
					modifier.fields[ModifierFieldTypes.Speed].modValue+=_abilitySpeed;

				}else
				{
					// Unlike the apply path, the new field also sets defaultValue to the delta.
					ModifierField field=new ModifierField();
					field.isApplyToDefault=false;
					field.valueType.type=ModifierValueTypes.isRealValue;
					field.modType=ModifierFieldTypes.Speed;
					field.modValue=_abilitySpeed;
					field.defaultValue=_abilitySpeed;
					field.applyType=ModifierApplyTypes.Additive;
					modifier.fields.Add(field.modType,field);
				}
				BaseEnemyEntity e = parentComponent.parentAffect.Destination as BaseEnemyEntity; 
				if(null != e) {
					if(null != e.info.renderer) {
						if(e.info.renderer.materials != null)
						{
							for(int i=0;i<e.info.renderer.materials.Length;i++)
							{
								// Restores only those indices for which a color was saved.
								if(e.info.renderer.materials[i].HasProperty("_Color") && defaultColors.Count > i)
									e.info.renderer.materials[i].SetColor("_Color", defaultColors[i]);
							}
						}
					}
				}
			}
		return true;
		}
		return false;
	}
	override protected void DestroyAbilityFX() {
		base.DestroyAbilityFX();
		// When the ability never started, the colors are left as they are.
		if(!_wasStarted)
			return;
		if(null != parentComponent && null != parentComponent.parentAffect && parentComponent.parentAffect.Destination != null)	{
			BaseEnemyEntity e = parentComponent.parentAffect.Destination as BaseEnemyEntity; 
			if(null != e) {
				if(null != e.info.renderer) {
					if(e.info.renderer.materials != null)
					{
						for(int i=0;i<e.info.renderer.materials.Length;i++)
						{
							if(e.info.renderer.materials[i].HasProperty("_Color") && defaultColors != null && defaultColors.Count > i)
								e.info.renderer.materials[i].SetColor("_Color", defaultColors[i]);
						}
					}
				}
			}
		}
	}
}
}
