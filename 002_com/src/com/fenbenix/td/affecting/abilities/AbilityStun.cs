/*
 * Stops an enemy by forcing its speed to 0 and later writes a saved speed back. The constructor
 * removes Unknown from the abilities blocked on apply and adds Accelerator, Slowdown and
 * Teleporter. ApplyToModifier adds any Speed already in the modifier to the target's current Speed
 * modValue, stores the total in _abilitySpeed and makes the modifier's Speed field a replacive 0.
 * UnapplyFromModifier writes a replacive Speed field holding that stored value, so an apply must
 * precede it.
 */
namespace com.fenbenix.td.affecting.abilities
{
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using FlagsHelper=com.fenbenix.td.utils.FlagsHelper;

public class AbilityStun : Ability
{
	private float _abilitySpeed=0;

	public AbilityStun()
	{
	}
	
	public AbilityStun(AbilitySettingsSL settings) : base(settings)
	{
		_blockAbilitiesOnApply = FlagsHelper.Unset(_blockAbilitiesOnApply, AbilityTypes.Unknown);
		_blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Accelerator);
		_blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Slowdown);
		_blockAbilitiesOnApply = FlagsHelper.Set(_blockAbilitiesOnApply, AbilityTypes.Teleporter);
	}
	
	public float abilitySpeed { get { return _abilitySpeed; } }
	override public bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
	{
		if(base.ApplyToModifier(ref modifier,damageModifier)) 
		{
			// chance is only tested for being nonzero here; this class makes no roll.
			if(settings.chance!=0)
			{
				ModifierComponent comp=(ModifierComponent)parentComponent.parentAffect.Destination.LookupComponentByType<ModifierComponent>();
				
				if(null!=comp.currentModifier && comp.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
				{	
					float speed=comp.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
					
					if(modifier.HasModifierField(ModifierFieldTypes.Speed)){
						
						// Example: current speed 3 plus a pending Speed of 1 stores 4 as the speed
						// to restore.
						speed+=modifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
					}
					
					// A zero or negative duration applies nothing and returns false.
					if(settings.durationSeconds>0)
					{
						_abilitySpeed=speed;
						
						if(modifier.HasModifierField(ModifierFieldTypes.Speed)){
							
							// Replacive with 0 sets the speed to zero instead of adding to it.
							modifier.fields[ModifierFieldTypes.Speed].applyType=ModifierApplyTypes.Replacive;
							modifier.fields[ModifierFieldTypes.Speed].modValue=0;
							
						}else
						{
							ModifierField field=new ModifierField();
							field.isApplyToDefault=false;
							field.valueType.type=ModifierValueTypes.isRealValue;
							field.modType=ModifierFieldTypes.Speed;
							field.modValue=0;
							field.applyType=ModifierApplyTypes.Replacive;
							modifier.fields.Add(field.modType,field);
						}
						
						return true;
					}
				}
			}
			
		}
		return false;
	}
	
	override public  bool UnapplyFromModifier(ref Modifier modifier)
	{
		if(base.UnapplyFromModifier(ref modifier)) 
		{
			if(settings.chance!=0)
			{
				if(modifier.HasModifierField(ModifierFieldTypes.Speed)){
					
					modifier.fields[ModifierFieldTypes.Speed].applyType=ModifierApplyTypes.Replacive;
					// Replacive, so the stored speed overwrites the stunned value of 0 rather than
					// adding to it.
					modifier.fields[ModifierFieldTypes.Speed].modValue=_abilitySpeed;
					
				}else
				{
					ModifierField field=new ModifierField();
					field.isApplyToDefault=false;
					field.valueType.type=ModifierValueTypes.isRealValue;
					field.modType=ModifierFieldTypes.Speed;
					field.modValue=_abilitySpeed;
					field.defaultValue=_abilitySpeed;
					field.applyType=ModifierApplyTypes.Replacive;
					modifier.fields.Add(field.modType,field);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// chance is shown as a percentage; 0.25 becomes 25.
	/// </summary>
	override public float GetAbilityFirstValue(Modifier modifier)	{ return settings.chance*100; }
	override public float GetAbilitySecondValue(Modifier modifier)	{ return settings.durationSeconds; }
}
}
