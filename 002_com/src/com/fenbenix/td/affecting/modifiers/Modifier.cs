/*
 * Holds a set of stat fields, one per ModifierFieldTypes key, and combines two such sets with +
 * and -. The left operand carries the current stats and the right operand the effect to add or
 * remove. Each field type the two share is recomputed from the effect's apply type and value type,
 * then range-checked. Stackable effects go through a per-type stack kept on the left operand and
 * handed on to the result, so the same stack must travel with the stats across successive + and -
 * calls for removals to find their entries. ModifierField is a reference type, so +, -, reset,
 * save and enlarge change the existing field objects in place, and only the DeepCopy methods make
 * new ones.
 */
using System.Collections.Generic;
using System;
using com.fenbenix.td.core;
using Object = System.Object;
using UnityEngine;
using FlagsHelper = com.fenbenix.td.utils.FlagsHelper;


/// <summary>
/// Modifier that allow to change hero's stats during exact time.
/// </summary>
namespace com.fenbenix.td.affecting.modifiers
{
	/// <summary>
	/// Set of modifier fields that change an object's stats
	/// </summary>
	public class Modifier : IComparable
	{
        /// <summary>
        /// One lock shared by every instance. Each + and - call runs under it, so no two additions
        /// or subtractions run at once, on any Modifiers.
        /// </summary>
        private static object _thisLock = new Object();

        /// <summary>
        /// Current fields keyed by type. AddField keeps the first field given for a type and
        /// ignores later ones.
        /// </summary>
        public Dictionary<ModifierFieldTypes, ModifierField>    _fields;
        public Dictionary<ModifierFieldTypes, ModifierField>    _defaultFields;

        /// <summary>
        /// When set, ResetToDefault restores values from this component's OriginalModifier instead
        /// of from each field's own defaultValue.
        /// </summary>
        protected  ModifierComponent                            _parentComponent;

        public ModifierComponent parentComponent
        {
            get
            {
                return _parentComponent;
            }
            set
            {
                _parentComponent = value;
            }
        }

        /// <summary>
        /// Holds, per field type, the stackable entries added by +. After each addition the list is
        /// sorted with ModifierField.CompareTo, and the entry at index 0 is the one whose effect is
        /// on the stat.
        /// </summary>
        protected Dictionary<ModifierFieldTypes, List<ModifierField>> _fieldsStack;

        /// <summary>
        /// Result flag of the + or - that built this instance. Constructors without an applied
        /// argument set it true, and so does Clear.
        /// </summary>
        protected bool _isApplied;

        /// <summary>
        /// True for a null or empty field dictionary; the stack is not looked at.
        /// </summary>
        public bool IsEmpty
        {
            get { return (_fields == null) || (_fields.Count==0); }
        }

		/// <summary>
		/// Empties the fields and the stack in place, so any Modifier sharing these dictionaries
		/// sees them emptied too, such as a ShallowCopy or a sum built on this stack.
		/// parentComponent is kept.
		/// </summary>
		public void Clear()
		{
            if (_fields == null)
		        _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();            

            if (_fieldsStack == null)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;
		}

        public Modifier()
        {                      
            // On a new instance both dictionaries are null, so each constructor starts from fresh
            // empty ones.
            if(_fields==null)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else                
                _fields.Clear();                   

            if (_fieldsStack == null)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;
        }

        /// <summary>
        /// Takes each field reference from the dictionary through AddField. The fields are
        /// therefore shared with the source, and a zero defaultValue on them is overwritten with
        /// modValue.
        /// </summary>
        public Modifier(Dictionary<ModifierFieldTypes, ModifierField> modFields)
        {            
            if(_fields == null)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else                
                _fields.Clear();                    

            if (_fieldsStack == null)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;
            
            foreach (ModifierField item in modFields.Values)
            {
                this.AddField(item);
            }
        }

        /// <summary>
        /// The fieldsStack argument is kept as this instance's stack, so a sum assigned back goes on
        /// stacking and removing on the same history; applied sets the flag.
        /// </summary>
        public Modifier(Dictionary<ModifierFieldTypes, ModifierField> modFields, Dictionary<ModifierFieldTypes, List<ModifierField>> fieldsStack, bool applied)
        {
            if (_fields == null)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            // On a new instance _fieldsStack is null, so this branch always runs and keeps the
            // caller's dictionary itself, not a copy. A null argument gives a fresh stack.
            if (_fieldsStack == null)
                _fieldsStack = fieldsStack ?? new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = applied;

            foreach (ModifierField item in modFields.Values)
            {
                this.AddField(item);
            }
        }
        
        /// <summary>
        /// Array form, as ModifierSL.GetModifier uses; the fields are again taken by reference
        /// through AddField.
        /// </summary>
        public Modifier(ModifierField[] modFields)
        {            
            if(_fields == null)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else                
                _fields.Clear();                    

            if (_fieldsStack == null)
                _fieldsStack = new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = true;

            foreach(ModifierField item in modFields)
            {
                this.AddField(item);
            }
        }

        /// <summary>
        /// Array form of the stack-keeping constructor above; the given stack dictionary becomes
        /// this instance's own.
        /// </summary>
        public Modifier(ModifierField[] modFields, Dictionary<ModifierFieldTypes, List<ModifierField>> fieldsStack, bool applied)
        {
            if (_fields == null)
                _fields = new Dictionary<ModifierFieldTypes, ModifierField>();
            else
                _fields.Clear();

            if (_fieldsStack == null)
                _fieldsStack = fieldsStack ?? new Dictionary<ModifierFieldTypes, List<ModifierField>>();
            else
                _fieldsStack.Clear();

            _isApplied = applied;

            foreach (ModifierField item in modFields)
            {
                this.AddField(item);
            }
        }

        public void AddField(ModifierField modField)
        {
            // A zero defaultValue is treated as unset and filled from modValue, e.g. a field with
            // modValue 50 and no default gets default 50. This changes the caller's field object.
            if (modField.defaultValue == 0.0f)
                modField.defaultValue = modField.modValue;
            // A field whose type is already present is ignored, not merged and not replaced.
            if(!_fields.ContainsKey(modField.modType))
                _fields.Add(modField.modType, modField);
        }

        public void RemoveField(ModifierFieldTypes modFieldType)
        {
            if(HasModifierField(modFieldType))
                fields.Remove(modFieldType);
        }

        /// <summary>
        /// Returns the field for the type, or null when there is none, so callers must handle null.
        /// </summary>
        public ModifierField GetFieldByType(ModifierFieldTypes modType)
        {
            ModifierField mf;

            if (fields.TryGetValue(modType, out mf))
            {
                return mf;
            }

            return mf;
        }

        public bool HasModifierField(ModifierFieldTypes modType)
        {
            if(_fields != null)
            {
                return _fields.ContainsKey(modType);
            }

            return false;
        }

        /// <summary>
        /// Predicts, without changing anything, whether adding modToApply keeps each shared field
        /// inside its range. For a percent entry, the base is defaultValue when the entry has
        /// isApplyToDefault, otherwise modValue, plus that base times the percent. A real entry's
        /// value is added to the base. applyType and fromDefault are not consulted, bit-flag
        /// entries are skipped, and types only in modToApply are ignored. Example: modValue 90 with
        /// range 0..100 and real +20 gives 110, so the result is false.
        /// </summary>
        public bool IsAppliable(Modifier modToApply)
        {
            bool appliable = true;

            foreach (ModifierField field in fields.Values)
            {
                ModifierField f = field;
                ModifierField f2 = null;
                
                if (modToApply.fields.TryGetValue(field.modType, out f2))
                {
                    if (f2.valueType.type == ModifierValueTypes.isBitFlag)
                    {
                        continue;
                    }

                    float value = f.modValue;
                    if (f2.valueType.type == ModifierValueTypes.isPercent)
                        value = ((f2.isApplyToDefault) ? field.defaultValue : field.modValue) + ((f2.isApplyToDefault) ? field.defaultValue : field.modValue) * (f2.modValue / 100.0f);
                    else if (f2.valueType.type == ModifierValueTypes.isRealValue)
                        value = ((f2.isApplyToDefault) ? field.defaultValue : field.modValue) + f2.modValue;

                    // Equal minValue and maxValue mean no range, so such a field never makes the
                    // result false.
                    if ((value < f.minValue || value > f.maxValue) && f.minValue!=f.maxValue)
                        appliable = false;
                }
                
            }

            return appliable;
        }

        /// <summary>
        /// MemberwiseClone copies only references, so the copy shares the fields dictionary, the
        /// stack and the field objects with this instance.
        /// </summary>
        public Modifier ShallowCopy()
        {
            return (Modifier)this.MemberwiseClone();
        }

        /// <summary>
        /// Builds new field objects with the same values and attaches them to the given component.
        /// valueType and the damageTypes elements stay shared, and only the damageTypes array
        /// itself is cloned. The copy gets a new empty stack and isApplied true, so stacked entries
        /// are not carried over.
        /// </summary>
        public Modifier DeepCopy(ModifierComponent parentComponent)
        {
            Modifier other = new Modifier();

            foreach (ModifierField item in fields.Values)
            {
                ModifierField newItem = new ModifierField();
                newItem.isApplyToDefault = item.isApplyToDefault;
                newItem.valueType        = item.valueType;
                newItem.modType          = item.modType;
                newItem.modValue         = item.modValue;
                newItem.defaultValue     = item.defaultValue;
                newItem.applyType        = item.applyType;
                newItem.bitFlag          = item.bitFlag;
                newItem.minValue         = item.minValue;
                newItem.maxValue         = item.maxValue;
                newItem.notification     = item.notification;
                newItem.damageBitFlag    = item.damageBitFlag;
                newItem.isStackable      = item.isStackable;
                
                if (item.damageTypes != null)
                    newItem.damageTypes = item.damageTypes.Clone() as DamageTypeSL[];

                other.fields.Add(newItem.modType, newItem);
            }
            other.parentComponent = parentComponent;
            return other;
        }

        /// <summary>
        /// Same copy as above, but the copy keeps this instance's parentComponent.
        /// </summary>
        public Modifier DeepCopy()
        {
            Modifier other = new Modifier();

            foreach (ModifierField item in fields.Values)
            {
                ModifierField newItem = new ModifierField();
                newItem.isApplyToDefault = item.isApplyToDefault;
                newItem.valueType = item.valueType;
                newItem.modType = item.modType;
                newItem.modValue = item.modValue;
                newItem.defaultValue = item.defaultValue;
                newItem.applyType = item.applyType;
                newItem.bitFlag = item.bitFlag;
                newItem.minValue = item.minValue;
                newItem.maxValue = item.maxValue;
                newItem.notification = item.notification;
                newItem.damageBitFlag = item.damageBitFlag;
                newItem.isStackable = item.isStackable;

                if (item.damageTypes != null)
                    newItem.damageTypes = item.damageTypes.Clone() as DamageTypeSL[];

                other.fields.Add(newItem.modType, newItem);
            }
            other.parentComponent = parentComponent;
            return other;
        }

        /// <summary>
        /// Deep copy that leaves out the field of the given type; if this instance lacks that type,
        /// the result is a full copy.
        /// </summary>
        public Modifier DeepCopyExcludeType(ModifierFieldTypes fieldType)
        {
            Modifier other = new Modifier();

            foreach (ModifierField item in fields.Values)
            {
                if (item.modType != fieldType)
                {
                    ModifierField newItem = new ModifierField();
                    newItem.isApplyToDefault = item.isApplyToDefault;
                    newItem.valueType = item.valueType;
                    newItem.modType = item.modType;
                    newItem.modValue = item.modValue;
                    newItem.defaultValue = item.defaultValue;
                    newItem.applyType = item.applyType;
                    newItem.bitFlag = item.bitFlag;
                    newItem.minValue = item.minValue;
                    newItem.maxValue = item.maxValue;
                    newItem.notification = item.notification;
                    newItem.damageBitFlag = item.damageBitFlag;
                    newItem.isStackable = item.isStackable;

                    if (item.damageTypes != null)
                        newItem.damageTypes = item.damageTypes.Clone() as DamageTypeSL[];

                    other.fields.Add(newItem.modType, newItem);
                }
            }
            other.parentComponent = parentComponent;
            return other;
        }

        /// <summary>
        /// Deep copy holding at most the field of the given type. If this instance lacks it, the
        /// result is empty but still keeps parentComponent.
        /// </summary>
        public Modifier DeepCopyExcludeAllExceptOne(ModifierFieldTypes fieldType)
        {
            Modifier other = new Modifier();

            foreach (ModifierField item in fields.Values)
            {
                if (item.modType == fieldType)
                { 
                    ModifierField newItem = new ModifierField();
                    newItem.isApplyToDefault = item.isApplyToDefault;
                    newItem.valueType = item.valueType;
                    newItem.modType = item.modType;
                    newItem.modValue = item.modValue;
                    newItem.defaultValue = item.defaultValue;
                    newItem.applyType = item.applyType;
                    newItem.bitFlag = item.bitFlag;
                    newItem.minValue = item.minValue;
                    newItem.maxValue = item.maxValue;
                    newItem.notification = item.notification;
                    newItem.damageBitFlag = item.damageBitFlag;
                    newItem.isStackable = item.isStackable;

                    if (item.damageTypes != null)
                        newItem.damageTypes = item.damageTypes.Clone() as DamageTypeSL[];

                    other.fields.Add(newItem.modType, newItem);
                }
            }
            other.parentComponent = parentComponent;
            return other;
        }


        /// <summary>
        /// Compares only the types present in both modifiers, by value type and modValue. A type
        /// held by one side only is ignored, so an empty modifier equals any modifier, and so do
        /// two with no type in common.
        /// </summary>
        public override bool Equals(Object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to Modifier return false.
            Modifier p = obj as Modifier;
            if ((System.Object)p == null)
            {
                return false;
            }

            foreach(ModifierFieldTypes type in fields.Keys)
            {
                ModifierField f;
                ModifierField fp;

                if(fields.TryGetValue(type, out f) && p.fields.TryGetValue(type, out fp))
                {
                    if(f.valueType.type!=fp.valueType.type)
                        return false;

                    if (f.modValue != fp.modValue)
                        return false;
                }
            }

            return true;  
        }

        /// <summary>
        /// Returns 1 for null, for a non-Modifier, for different field counts or for a missing
        /// type. Otherwise the first field, in this dictionary's order, whose modValue differs
        /// decides the sign, and 0 means all modValues match. Value types and bounds are not
        /// compared.
        /// </summary>
        public int CompareTo(object compared)
        {
            if (compared == null)
                return 1;

            Modifier comparedMod = compared as Modifier;
            
            if (comparedMod == null)
                return 1;

            if (fields.Count != comparedMod.fields.Count)
                return 1;

            foreach (ModifierFieldTypes type in fields.Keys)
            {
                if (!comparedMod.HasModifierField(type))
                    return 1;
              
            }


            foreach (ModifierField field in fields.Values)
            {
                ModifierField field2 = comparedMod.GetFieldByType(field.modType);
                if (field.modValue > field2.modValue)
                    return 1;
                else if (field.modValue < field2.modValue)
                    return  -1;
                
            }

            return 0;
        }

        /// <summary>
        /// Sums the fields' own hash codes as a float and truncates to int, so the order of the
        /// fields does not matter.
        /// </summary>
        public override int GetHashCode()
        {
	        float sum = 0;
            foreach (ModifierField field in fields.Values)
            {
                sum += field.GetHashCode();
            }
	        return (int) sum;
        }

        /// <summary>
        /// Changes the existing field objects in place and then swaps in a new dictionary holding
        /// them.
        /// </summary>
        public void ResetToDefault()
        {
            Dictionary<ModifierFieldTypes, ModifierField> newFields = new Dictionary<ModifierFieldTypes, ModifierField>();

            // With a parent component, each field takes minValue, modValue and maxValue from the
            // matching field of the component's OriginalModifier.
            if (null != parentComponent)
            {
                foreach (ModifierField modField in _fields.Values)
                {
                    ModifierField f2 = modField;
                    ModifierField originalModField = parentComponent.OriginalModifier.GetFieldByType(modField.modType);
                    // A field with no counterpart in OriginalModifier is left out of the new
                    // dictionary, so it is dropped from this modifier.
                    if (null != originalModField)
                    {
                        f2.minValue = originalModField.minValue;
                        f2.modValue = originalModField.modValue;
                        f2.maxValue = originalModField.maxValue;
                        newFields.Add(modField.modType,f2);
                    }
                }
            }
            else
            {
                // Without a parent, each modValue goes back to its defaultValue and the bounds
                // stay as they are.
                foreach (ModifierField modField in fields.Values)
                {
                    ModifierField f2 = modField;
                    f2.modValue = f2.defaultValue;

                    newFields.Add(modField.modType, f2);
                }
            }

            _fields = newFields;
        }

        /// <summary>
        /// Makes the current modValue the new default and widens the range to include it. A
        /// negative default below minValue lowers minValue, and a positive one above maxValue
        /// raises maxValue. Example: modValue 150 with range 0..100 gives defaultValue 150 and
        /// range 0..150.
        /// </summary>
        public void SaveToDefault()
        {
            Dictionary<ModifierFieldTypes, ModifierField> newFields = new Dictionary<ModifierFieldTypes, ModifierField>();

            foreach (ModifierField modField in fields.Values)
            {
                ModifierField f2 = modField;
                f2.defaultValue = f2.modValue;

                if (f2.defaultValue < 0.0f && f2.defaultValue < f2.minValue)
                    f2.minValue = f2.defaultValue;

                if (f2.defaultValue > 0.0f && f2.defaultValue > f2.maxValue)
                    f2.maxValue = f2.defaultValue;

                newFields.Add(modField.modType, f2);
            }

            _fields = newFields;
        }

        /// <summary>
        /// Widens the range of each field that also appears in the argument, on the side its value
        /// points to: a negative modValue moves minValue, otherwise maxValue moves. A percent entry
        /// adds modValue times the percent, and a real entry adds its value; other value types
        /// leave the bound as it is. Example: modValue 100, maxValue 100 and +20 percent give
        /// maxValue 120, while modValue -50, minValue -50 and 20 percent give minValue -60.
        /// </summary>
        public void EnlargeBy(Modifier modifierToEnlarge)
        {
            Dictionary<ModifierFieldTypes, ModifierField> newFields = new Dictionary<ModifierFieldTypes, ModifierField>();

            foreach (ModifierField modField in fields.Values)
            {
                ModifierField f2 = modField;
                ModifierField enlargeField = modifierToEnlarge.GetFieldByType(modField.modType);
                if (null != enlargeField)
                {
                    bool isNegative = f2.modValue < 0.0f;
                    float bound = isNegative ? f2.minValue : f2.maxValue;

                    if (enlargeField.valueType.type == ModifierValueTypes.isPercent)
                        bound += f2.modValue * enlargeField.modValue * 0.01f;
                    else if (enlargeField.valueType.type == ModifierValueTypes.isRealValue)
                        bound += enlargeField.modValue;

                    if (isNegative)
                        f2.minValue = bound;
                    else
                        f2.maxValue = bound;
                }

                newFields.Add(modField.modType, f2);
            }

            _fields = newFields;
        }

        /// <summary>
        /// Scales modValue and both bounds of one field type by coef, e.g. coef 2 turns 10 in 0..20
        /// into 20 in 0..40. Other fields pass through unchanged.
        /// </summary>
        public void EnlargeByCoef(ModifierFieldTypes fieldToEnlarge, float coef)
        {
            Dictionary<ModifierFieldTypes, ModifierField> newFields = new Dictionary<ModifierFieldTypes, ModifierField>();

            foreach (ModifierField modField in fields.Values)
            {
                ModifierField f2 = modField;
                if (modField.modType == fieldToEnlarge)
                {
                    f2.modValue *= coef;
                    f2.maxValue *= coef;
                    f2.minValue *= coef;
                }

                newFields.Add(modField.modType, f2);
            }

            _fields = newFields;
        }

        /// <summary>
        /// The setter replaces the dictionary without touching the stack.
        /// </summary>
        public Dictionary<ModifierFieldTypes, ModifierField> fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// The setter attaches a stack, which + and - then extend or shrink in place.
        /// </summary>
        public Dictionary<ModifierFieldTypes, List<ModifierField>> fieldsStack
        {
            get
            {
                return _fieldsStack;
            }
            set
            {
                _fieldsStack = value;
            }
        }

        public bool isApplied
        {
            get
            {
                return _isApplied;
            }
            set
            {
                _isApplied = value;
            }
        }

		/// <summary>
		/// Applies operand2 to operand1. Each operand1 field whose type operand2 also holds is
		/// recomputed, fields only in operand1 pass through, and types only in operand2 are
		/// dropped. operand1's field objects are changed in place and reused in the result, which
		/// also takes operand1's stack dictionary. The returned isApplied reflects the range check
		/// of the last bounded field that was recomputed, or true when there was none.
		/// </summary>
		public static Modifier operator+(Modifier operand1, Modifier operand2)
		{
            lock (_thisLock)
            {
                Dictionary<ModifierFieldTypes, ModifierField> dict = new Dictionary<ModifierFieldTypes, ModifierField>();
                bool canBeApplied = true;

                ModifierField container;
                foreach (ModifierField field in operand1.fields.Values)
                {
                    ModifierField f = field;
                    if (operand2.fields.TryGetValue(field.modType, out container))
                    {
                        if (container.valueType.type != ModifierValueTypes.isBitFlag)
                        {

                            // A stackable entry is pushed onto operand1's stack for this type and
                            // the stack is resorted. The entry is applied now only if it ends up
                            // on top.
                            if (container.isStackable)
                            {
                                if (!operand1.fieldsStack.ContainsKey(field.modType))
                                {
                                    operand1.fieldsStack.Add(field.modType, new List<ModifierField>());
                                }

                                operand1.fieldsStack[field.modType].Add(container);
                                // Sorting uses ModifierField.CompareTo, which orders by value only
                                // when both values are negative, putting the more negative first;
                                // any other pair reports 1.
                                operand1.fieldsStack[field.modType].Sort();
                                // This is an identity check, so an equal-valued entry already on
                                // top does not count as this one.
                                if (!ReferenceEquals(operand1.fieldsStack[field.modType][0], container))
                                {
                                    // A weaker entry is only held on the stack; the top one is already applied.
                                    dict.Add(field.modType, f);
                                    continue;
                                }
                                container = operand1.fieldsStack[field.modType][0];
                            }

                            float value;
                            value = f.modValue;
                            // For Additive percent, the base is defaultValue when isApplyToDefault
                            // is set, else modValue, and the percent is taken of defaultValue when
                            // valueType.fromDefault is set, else of modValue. Example: modValue
                            // 80, defaultValue 100, no isApplyToDefault, fromDefault set and +10
                            // give 80 + 100 * 0.1 = 90. Additive real adds the value to the base.
                            if (container.applyType == ModifierApplyTypes.Additive)
                            {
                                if (container.valueType.type == ModifierValueTypes.isPercent)
                                    value = ((container.isApplyToDefault) ? field.defaultValue : field.modValue) + ((container.valueType.fromDefault) ? field.defaultValue : field.modValue) * container.modValue * 0.01f;
                                else if (container.valueType.type == ModifierValueTypes.isRealValue)
                                    value = ((container.isApplyToDefault) ? field.defaultValue : field.modValue) + container.modValue;
                            }
                            else if (container.applyType == ModifierApplyTypes.Multiplicative)
                            {
                                // Multiplicative percent scales the base by the percent as a
                                // fraction, so 200 with 50 gives 100, and a real value multiplies
                                // directly. An applyType outside the three handled here leaves the
                                // value unchanged.
                                if (container.valueType.type == ModifierValueTypes.isPercent)
                                    value = ((container.isApplyToDefault) ? field.defaultValue : field.modValue) * container.modValue * 0.01f;
                                else if (container.valueType.type == ModifierValueTypes.isRealValue)
                                    value = ((container.isApplyToDefault) ? field.defaultValue : field.modValue) * container.modValue;
                            }
                            else if (container.applyType == ModifierApplyTypes.Replacive)
                            {
                                // Replacive sets the value outright, whatever the base and value
                                // type.
                                value = container.modValue;
                            }


                            // Gold is rounded down here and rounded up in -.
                            if (f.modType == ModifierFieldTypes.Gold)
                            {
                                value = Mathf.FloorToInt(value);
                            }

                            // With equal bounds the value is written as is, and canBeApplied keeps
                            // its earlier value.
                            if (f.minValue == f.maxValue)
                            {
                                f.modValue = value;
                            }
                            else
                            {
                                // An out-of-range result is written clamped to the range; it
                                // counts as applied only if the clamp still changed the value
                                // (a lethal hit past 0 health), not if the field was already at
                                // its bound (no healing past full health).
                                if ((value >= f.minValue && value <= f.maxValue) || Mathf.Clamp(value, f.minValue, f.maxValue) != f.modValue)
                                    canBeApplied = true;
                                else
                                    canBeApplied = false;

                                f.modValue = Mathf.Clamp(value, f.minValue, f.maxValue);
                            }
                        }
                        else
                        {
                            // For bit-flag entries with isApplyToDefault, all bits are cleared
                            // first so the entry's bits replace the set; otherwise the entry's
                            // bits are added to it.
                            if (container.isApplyToDefault)
                                f.bitFlag = FlagsHelper.Clear<EnemyBitFlags>(f.bitFlag);

                            f.bitFlag = FlagsHelper.Set<EnemyBitFlags>(f.bitFlag, container.bitFlag);
                        }
                    }
                    dict.Add(field.modType, f);
                }

                // AddField in the result fills any zero defaultValue from modValue.
                return new Modifier(dict, operand1.fieldsStack, canBeApplied);
            }
		}

		/// <summary>
		/// Reverses the effect of operand2 on operand1 with inverse formulas, under the same
		/// pass-through rules as +. Unlike +, an out-of-range result is not clamped: the field
		/// keeps its old value and isApplied becomes false. Once false, it stays false for the rest
		/// of the call.
		/// </summary>
		public static Modifier operator-(Modifier operand1, Modifier operand2)
		{
            lock (_thisLock)
            {

                Dictionary<ModifierFieldTypes, ModifierField> dict = new Dictionary<ModifierFieldTypes, ModifierField>();
                bool canBeApplied = true;

                ModifierField container;
                foreach (ModifierField field in operand1.fields.Values)
                {
                    ModifierField f = field;
                    if (operand2.fields.TryGetValue(field.modType, out container))
                    {
                        if (container.valueType.type != ModifierValueTypes.isBitFlag)
                        {
                            float value = f.modValue;

                            // Stackable entries are matched against the stack top with ==, which
                            // compares field values through ModifierField.Equals, not identity.
                            if (container.isStackable && operand1.fieldsStack.ContainsKey(field.modType) && operand1.fieldsStack[field.modType].Count > 0)
                            {
                                if (operand1.fieldsStack[field.modType][0] == container)
                                {
                                    operand1.fieldsStack[field.modType].RemoveAt(0);

                                    // The removed entry is undone by the formula below, and the
                                    // next stack top, if any, is then applied to the restored value.

                                    if (container.applyType == ModifierApplyTypes.Additive)
                                    {
                                        // Additive percent removal subtracts the same share: with
                                        // fromDefault set, defaultValue 100 and modValue 110 after
                                        // +10, the result is 110 - 100 * 0.1 = 100. Additive real
                                        // subtracts the value from modValue, whatever
                                        // isApplyToDefault says.
                                        if (container.valueType.type == ModifierValueTypes.isPercent)
                                            value = ((container.isApplyToDefault) ? field.defaultValue : field.modValue) - ((container.valueType.fromDefault) ? field.defaultValue : field.modValue) * container.modValue * 0.01f;

                                        if (container.valueType.type == ModifierValueTypes.isRealValue)
                                            value = field.modValue - container.modValue;
                                    }
                                    else if (container.applyType == ModifierApplyTypes.Multiplicative)
                                    {
                                        // Multiplicative removal divides, so 100 after 50 percent
                                        // gives 100 / 0.5 = 200. An entry value of 0 yields
                                        // infinity, which the range check rejects unless the
                                        // bounds are equal.
                                        if (container.valueType.type == ModifierValueTypes.isPercent)
                                            value = field.modValue / (container.modValue * 0.01f);

                                        if (container.valueType.type == ModifierValueTypes.isRealValue)
                                            value = field.modValue / container.modValue;
                                    }
                                    else if (container.applyType == ModifierApplyTypes.Replacive)
                                    {
                                        value = container.modValue;
                                    }

                                    // The next top is reapplied with the + formulas, but starting
                                    // from the restored value rather than from modValue.
                                    if (operand1.fieldsStack[field.modType].Count > 0)
                                    {
                                        container = operand1.fieldsStack[field.modType][0];
                                        float baseValue = (container.isApplyToDefault) ? field.defaultValue : value;

                                        if (container.applyType == ModifierApplyTypes.Additive)
                                        {
                                            if (container.valueType.type == ModifierValueTypes.isPercent)
                                                value = baseValue + ((container.valueType.fromDefault) ? field.defaultValue : value) * container.modValue * 0.01f;
                                            else if (container.valueType.type == ModifierValueTypes.isRealValue)
                                                value = baseValue + container.modValue;
                                        }
                                        else if (container.applyType == ModifierApplyTypes.Multiplicative)
                                        {
                                            if (container.valueType.type == ModifierValueTypes.isPercent)
                                                value = baseValue * container.modValue * 0.01f;
                                            else if (container.valueType.type == ModifierValueTypes.isRealValue)
                                                value = baseValue * container.modValue;
                                        }
                                        else if (container.applyType == ModifierApplyTypes.Replacive)
                                        {
                                            value = container.modValue;
                                        }
                                    }
                                }
                                else
                                {
                                    // An entry below the top never changed the stat, so it is only
                                    // taken off the stack, at its first Equals match, and the
                                    // value stays.
                                    operand1.fieldsStack[field.modType].Remove(container);
                                }
                            }
                            else
                            {
                                // Without a stack, the additive inverse is computed first and then
                                // overwritten when applyType is Multiplicative or Replacive, so
                                // applyType decides which formula wins.
                                if (container.valueType.type == ModifierValueTypes.isPercent)
                                    value = ((container.isApplyToDefault) ? field.defaultValue : field.modValue) - ((container.valueType.fromDefault) ? field.defaultValue : field.modValue) * container.modValue * 0.01f;

                                if (container.valueType.type == ModifierValueTypes.isRealValue)
                                    value = field.modValue - container.modValue;

                                if (container.applyType == ModifierApplyTypes.Multiplicative)
                                {
                                    if (container.valueType.type == ModifierValueTypes.isPercent)
                                        value = field.modValue / (container.modValue * 0.01f);
                                    else if (container.valueType.type == ModifierValueTypes.isRealValue)
                                        value = field.modValue / container.modValue;
                                }

                                if (container.applyType == ModifierApplyTypes.Replacive)
                                    value = container.modValue;

                            }

                            if (field.modType == ModifierFieldTypes.Gold)
                            {
                                value = Mathf.CeilToInt(value);
                            }

                            // Inside the range, or with equal bounds, the value is written;
                            // otherwise the field keeps its old value. The stack has already been
                            // changed above in either case.
                            if ((value >= f.minValue && value <= f.maxValue) || f.minValue == f.maxValue)
                            {
                                f.modValue = value;
                            }
                            else
                                canBeApplied = false;
                        }
                        else
                        {
                            // Bit-flag removal clears exactly the entry's bits, regardless of
                            // isApplyToDefault.
                            f.bitFlag = FlagsHelper.Unset<EnemyBitFlags>(f.bitFlag, container.bitFlag);
                        }
                    }

                    dict.Add(field.modType, f);
                }
                return new Modifier(dict, operand1.fieldsStack, canBeApplied);
            }
		}

		public static Modifier operator*(Modifier operand1, Modifier operand2)
		{
			return new Modifier();
		}

		public static Modifier operator/(Modifier operand1, Modifier operand2)
		{
			return new Modifier();
		}

        public static bool operator !=(Modifier operand1, Modifier operand2)
        {
            if ((object)operand1 == null)
            {
                return !((object)operand2 == null);
            }
            return !operand1.Equals(operand2);
        }

        /// <summary>
        /// Null-aware wrapper over Equals: two nulls are equal, and null against non-null is not.
        /// </summary>
        public static bool operator ==(Modifier operand1, Modifier operand2)
        {
            if ((object)operand1 == null)
            {
                return (object)operand2 == null;
            }
            return operand1.Equals(operand2);
        }
	}
}
