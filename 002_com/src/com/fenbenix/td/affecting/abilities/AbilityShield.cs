/*
 * Absorbs Health changes out of a pool of settings.healthReal, set in WarmUp; Start pings the
 * ability up at once. Each Health-bearing modifier drains the pool and is reduced accordingly, and
 * the shield deactivates once the pool reaches zero or below.
 */
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

namespace com.fenbenix.td.affecting.abilities
{
	public class AbilityShield : Ability
	{
	    /// <summary>
	    /// Remaining absorption; it falls as negative Health values are added to it.
	    /// </summary>
	    protected float _shieldPower;
        public AbilityShield()
        {
        }

        public AbilityShield(AbilitySettingsSL settings) : base(settings)
        {
        }

        public override void WarmUp()
        {
            base.WarmUp();
            _shieldPower = settings.healthReal;
        }
        public override void Start()
        {
            base.Start();
            PingUp(true);
        }

        public override bool ApplyToModifier(ref Modifier modifier, Modifier damageModifier)
        {
            if (base.ApplyToModifier(ref modifier, damageModifier))
            {
                if (modifier.HasModifierField(ModifierFieldTypes.Health))
                {
                    if (_shieldPower > 0)
                    {
                        // Damage is negative, so adding it drains the pool. The hit is zeroed
                        // while the pool stays positive; otherwise only the overflow passes
                        // through. Example: pool 50 and hit -80 give pool -30 and modValue -30.
                        _shieldPower += modifier.fields[ModifierFieldTypes.Health].modValue;
                        modifier.fields[ModifierFieldTypes.Health].modValue = _shieldPower > 0f ? 0f : _shieldPower;
                    }
                    else
                    {
                        modifier.fields[ModifierFieldTypes.Health].modValue = modifier.fields[ModifierFieldTypes.Health].modValue + _shieldPower;
                    }

                    // An exhausted pool deactivates the shield; the modifier is still reported as
                    // applied.
                    if (_shieldPower <= 0)
                    {
                        Deactivate();
                        return true;
                    }
                }
                return true;
            }
            return false;
        }



  }
}
