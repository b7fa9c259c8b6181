/*
 * Keeps the modifiers acting on an entity: a current Modifier that incoming modifiers replace, add
 * to or subtract from, and an original Modifier kept as a reference copy. Apply and unapply calls
 * attach the current modifier to this component and raise the matching events while the result
 * reports isApplied. Additive applies also show per-field notifications and request camera shake.
 * onReset restores the current modifier to its defaults and announces it again.
 */
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;

public class ModifierComponent : GameEntityComponent, com.fenbenix.td.core.IGameEntityComponent
{
	protected Modifier _currentModifier;
	protected Modifier _originalModifier;
	
    public ModifierComponent()
    {
        // do not leave them to be NULL!
        _currentModifier = new Modifier();
        _originalModifier = new Modifier();
    }
	
	public delegate void OnModifierAppliedDelegate(Modifier applyModifier);
	public delegate void OnModifierUnappliedDelegate(Modifier unapplyModifier);
	public delegate void OnAllModifiersUnappliedDelegate();
	
	public event OnModifierAppliedDelegate onModifierApplied;
	public event OnModifierUnappliedDelegate onModifierUnapplied;
	public event OnAllModifiersUnappliedDelegate onAllModifiersUnapplied;

    public bool isNotAffectable = false;

	#region Modifier members
	
	[UnityEngine.HideInInspector]
	public Affect parentAffect { get; protected set; }

	public Modifier OriginalModifier
	{
		get { return _originalModifier; }
	}
	
	#endregion
	
	#region UnitComponent members
	
	public override void Awake()
	{
		base.Awake();
	}

	#endregion
	
	#region Modifier members
	
	/// <summary>
	/// Listeners receive the whole reset modifier through onModifierApplied. An owner that is an
	/// Affect is also recorded as parentAffect.
	/// </summary>
	protected override void onReset()
	{
		base.onReset();
		if (_currentModifier != null)
		{
            _currentModifier.ResetToDefault();
            _currentModifier.parentComponent = this;			
		    if (onModifierApplied != null) onModifierApplied(_currentModifier);
		}
		
		if (Owner is Affect)
		{
			parentAffect = (Affect)Owner;
		}
	}
	
    public bool ApplyModifier(Modifier modifierToApply, bool withReplace)
	{	
		return ApplyModifier(modifierToApply, withReplace, true);
	}
	
	/// <summary>
	/// With withReplace, or a null current modifier, the current modifier becomes a deep copy whose
	/// values are saved as its defaults. The original is filled from the same modifier only while
	/// it is still empty. Otherwise the incoming modifier is combined with the current one by the +
	/// operator. Events run only if the result reports isApplied, and onModifierApplied receives
	/// the incoming modifier rather than the combined one.
	/// </summary>
	public bool ApplyModifier(Modifier modifierToApply, bool withReplace, bool notify)
	{
		if (_currentModifier == null || withReplace == true)
		{
			_currentModifier = modifierToApply.DeepCopy();
			if (_originalModifier.IsEmpty)
			{
				_originalModifier = modifierToApply.DeepCopy();
			}
			_currentModifier.SaveToDefault();
		}
		else
		{
			_currentModifier = _currentModifier + modifierToApply;
		}
		
		// Set after both branches because each one assigns _currentModifier.
		_currentModifier.parentComponent = this;		
		if (_currentModifier.isApplied)
		{
			if (withReplace == false && notify)
			{
				// A field notifies only if it has notification settings, a Library instance
				// exists, the current modifier has that field type and the source component has an
				// owner. For the bonusNotification prefab the value is split: modValue 15 with
				// optionalText "5" shows "10 + 5" followed by the localized bonus label.
				foreach (var mField in modifierToApply.fields.Values)
				{
					if (mField.notification != null && Library.instance != null && _currentModifier.HasModifierField(mField.modType) 
                        && null != modifierToApply.parentComponent && modifierToApply.parentComponent.Owner != null)
					{
                        if (mField.notification.prefab != "bonusNotification")
                        {
                            NotificationManager.Instance.NotifyWithSettingAndEntity(mField.notification, (GameEntity)modifierToApply.parentComponent.Owner,
                                mField.notification.showValue ? ((int)mField.modValue).ToString() : string.Empty);
                        }
                        else
                        {
                            NotificationManager.Instance.NotifyWithSettingAndEntity(mField.notification, (GameEntity)modifierToApply.parentComponent.Owner,
                                mField.notification.showValue ? ((int)mField.modValue - int.Parse(mField.notification.optionalText)).ToString() + " + " + mField.notification.optionalText +
                                " " + Localization.instance.Get("#PRIME_BONUS") : string.Empty);
                        }
					}
				}		
			}
			
			// Camera shake is requested only on additive applies, using the incoming field's
			// value.
			if (!withReplace && modifierToApply.HasModifierField(com.fenbenix.td.core.ModifierFieldTypes.ShakeCamera))
			{
				GlobalEventManager.Instance.InvokeEventHandlers(com.fenbenix.td.core.GlobalEvents.SHAKE_CAMERA, Owner, new com.fenbenix.td.core.GlobalEventsArgs(modifierToApply.GetFieldByType(com.fenbenix.td.core.ModifierFieldTypes.ShakeCamera).modValue));
			}
			
			if (onModifierApplied != null) onModifierApplied(modifierToApply);
		}
		
		return _currentModifier.isApplied;
	}

    /// <summary>
    /// Subtracts the modifier. onModifierUnapplied fires only if the result still reports
    /// isApplied.
    /// </summary>
    public bool UnapplyModifier(Modifier modifierToUnapply)
	{
        if (_currentModifier != null)
        {
            _currentModifier -= modifierToUnapply;
        }

	    _currentModifier.parentComponent = this;
		if (_currentModifier.isApplied && onModifierUnapplied != null)
            onModifierUnapplied(modifierToUnapply);

	    return _currentModifier.isApplied;
	}
	
	public void UnapplyAllModifiers()
	{
		if (_currentModifier != null)
		{
			_currentModifier.ResetToDefault();
		}

        if (onAllModifiersUnapplied != null)
            onAllModifiersUnapplied();
	}
	
	/// <summary>
	/// Replaces without ApplyModifier's notifications, then notifies here for every field using the
	/// plain value text. It checks only that the source component exists.
	/// </summary>
	public void ReplaceWithModifier(Modifier replaceModifier)
	{		
		ApplyModifier(replaceModifier, true);

        foreach (var mField in replaceModifier.fields.Values)
        {
            if (mField.notification != null && Library.instance != null && _currentModifier.HasModifierField(mField.modType)
                && null != replaceModifier.parentComponent)
            {
				NotificationManager.Instance.NotifyWithSettingAndEntity(mField.notification, (GameEntity)replaceModifier.parentComponent.Owner,
                    mField.notification.showValue ? ((int)mField.modValue).ToString() : string.Empty);
            }
        }
	}

    public void EnlargeModifier(Modifier modifierToEnlarge)
    {
        currentModifier.EnlargeBy(modifierToEnlarge);
    }

	public Modifier Clone()
	{
		if (null != _currentModifier)
		    return _currentModifier.DeepCopy();
		return null;
	}
	
	/// <summary>
	/// Builds a new original whose defaults are the current values and widens bounds to fit them: a
	/// value of -5 with minValue -3 lowers minValue to -5, and 12 with maxValue 10 raises maxValue
	/// to 12.
	/// </summary>
	public void SaveToOriginal()
	{
		var fields = new Dictionary<com.fenbenix.td.core.ModifierFieldTypes, ModifierField>();
		foreach (var field in _currentModifier.fields.Values)
		{
			var variableField = field;
			variableField.defaultValue = variableField.modValue;
			if (variableField.defaultValue < 0f && variableField.defaultValue < variableField.minValue)
			{
				variableField.minValue = variableField.defaultValue;
			}
			if (variableField.defaultValue > 0f && variableField.defaultValue > variableField.maxValue)
			{
				variableField.maxValue = variableField.defaultValue;
			}
			fields.Add(field.modType, variableField);
		}
        
		_originalModifier = new Modifier(fields);
	}
	
	/// <summary>
	/// Replaces both with new empty modifiers attached to this component, keeping them non-null as
	/// the constructor does.
	/// </summary>
	public void Clear()
	{
        _currentModifier = new Modifier();
        _currentModifier.parentComponent = this;
        _originalModifier = new Modifier();
        _originalModifier.parentComponent = this;
	}
	
	public bool isEmpty
	{
		get 
		{
			return _currentModifier == null || _currentModifier.fields.Count == 0;
		}
	}
	
	public Modifier currentModifier
	{
		get 
		{ 
			return _currentModifier; 
		}
		set 
		{ 
			_currentModifier = value; 
		}
	}
	
	#endregion
}
