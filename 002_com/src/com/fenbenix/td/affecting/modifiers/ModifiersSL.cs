/*
 * Defines the XML-serializable shapes of modifier data and the ModifierField unit that Modifier
 * works on. ModifierSL holds a flat array of fields read from XML and turns it into a Modifier on
 * demand. DamageTypesSL keeps one ModifierSL per damage type, looks them up by the flag on their
 * DamageType field and caches each hit. ModifierField carries a stat's type, value type, apply
 * type, current, default and bound values and its flags. Its Equals and CompareTo decide how
 * Modifier's stack matches and orders stackable entries.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

namespace com.fenbenix.td.affecting.modifiers
{
	/// <summary>
	/// Modifier is an object that contains all the information about
	/// temporary change in specified hero's states. 
	/// </summary>
    [Serializable]
    public class ModifierSL
    {
        /// <summary>
        /// Serialized as a modifiers element with one modField child per field; it starts as an
        /// empty array.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(ModifierField), ElementName="modField")]
        [System.Xml.Serialization.XmlArrayAttribute("modifiers")]
        public ModifierField[] fields = new ModifierField[] { };

        public ModifierSL() 
        {
            fields = new ModifierField[] { };
        }

        /// <summary>
        /// Copies the field references, not clones, in the dictionary's order. A null modifier or a
        /// null field dictionary gives an empty array.
        /// </summary>
        public ModifierSL(Modifier mod)
        {
            if (mod != null && mod.fields != null)
            {
                ModifierField[] fields_ = new ModifierField[mod.fields.Count];
                int index = 0;
                foreach (ModifierField field in mod.fields.Values)
                {
                    fields_[index] = field;
                    index++;
                }

                this.fields = fields_;
            }
            else
                fields = new ModifierField[]{ };
        }

        /// <summary>
        /// The first field of the type wins. An absent type gives 0, the same as a stored 0.
        /// </summary>
        public float  GetValueByType(ModifierFieldTypes mft)
        {
            foreach (ModifierField field in fields)
            {
                if (field.modType == mft)
                    return field.modValue;
            }

            return 0.0f;
        }

        /// <summary>
        /// Returns the bitFlag of the first EnemyType field, or None when there is no such field.
        /// </summary>
        public EnemyBitFlags GetEnemyType()
        {
            foreach (ModifierField field in fields)
            {
                if (field.modType == ModifierFieldTypes.EnemyType)
                    return field.bitFlag;
            }

            return EnemyBitFlags.None;
        }

        /// <summary>
        /// Makes the same per-field copy as Modifier.DeepCopy and keeps the array order. valueType
        /// and the damageTypes elements remain shared.
        /// </summary>
        public ModifierField[] CloneFields()
        {
            ModifierField[] result = new ModifierField[this.fields.Length];
            int index = 0;
            foreach (ModifierField item in this.fields)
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

                result[index++] = newItem;
            }
            return result;
        }

        /// <summary>
        /// Builds a new Modifier on each call from the array's own field objects, so the Modifier
        /// and this array share them. AddField fills zero defaults on them, and later + or - calls
        /// change them here too. For duplicate types, the first field is kept.
        /// </summary>
        public Modifier GetModifier()
        {
            return new Modifier(fields);
        }

        public bool isEmpty
        {
            get
            {
                return fields.Length <= 0;
            }
        }
    }
    
    [Serializable]
    public class DamageTypesSL
    {
        [System.Xml.Serialization.XmlAttributeAttribute("name")]
        public string name;
        
        [System.Xml.Serialization.XmlArrayAttribute("data")]
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(ModifierSL), ElementName="damageType")]
        public ModifierSL[] damageTypes;

        /// <summary>
        /// Lazily built lookup that serialization does not write.
        /// </summary>
        [NonSerialized]
        private Dictionary<DamageTypeBitFlags, Modifier> _modifiersCache;
        
        /// <summary>
        /// Returns the modifier whose DamageType field carries exactly this flag value, so a
        /// combined flag matches only an entry with the same combination. Entries are scanned from
        /// last to first, so a later duplicate wins. A hit is cached, and the same Modifier object
        /// is returned on every later call; a miss is not cached and rescans each time.
        /// </summary>
        public Modifier GetModifierForType(DamageTypeBitFlags damageType)
        {
            if (damageTypes == null || damageTypes.Length == 0)
                return null;

            if (_modifiersCache == null)
                _modifiersCache = new Dictionary<DamageTypeBitFlags, Modifier>();

            Modifier result = null;

            if (!_modifiersCache.TryGetValue(damageType, out result))
            {
                for(int i=damageTypes.Length-1; i>=0; i--)
                {
                    // Each scanned entry is turned into a fresh Modifier, even when it does not
                    // match.
                    result = damageTypes[i].GetModifier();
                    ModifierField field = result.GetFieldByType(ModifierFieldTypes.DamageType);
                    if (field.damageBitFlag == damageType)
                    {
                        _modifiersCache.Add(damageType, result);
                        return result;
                    }
                }
            }
            else
            {
                return result;
            }

            return null;
        }
    }

    [Serializable]
    public class ValueTypeSL
    {
        /// <summary>
        /// Read by + and - for additive percent entries: when set, the percent is taken of
        /// defaultValue instead of modValue.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("fromDefault")]
        public bool fromDefault;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public ModifierValueTypes type;
    }

    [Serializable]
    public class DamageTypeSL
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public DamageTypeBitFlags type;
    }
    


	/// <summary>
	/// The minimum operational value of Modifier.
	/// </summary>
    [Serializable()]
    public class ModifierField : IComparable
    {
        [System.Xml.Serialization.XmlAttributeAttribute("modType")]
        public ModifierFieldTypes modType;

        [System.Xml.Serialization.XmlElementAttribute(typeof(ValueTypeSL), ElementName = "valueType")]
        public ValueTypeSL valueType;

        [System.Xml.Serialization.XmlAttributeAttribute("isApplyToDefault")]
        public bool isApplyToDefault;

        /// <summary>
        /// The numbers are stored in SecureFloat wrappers behind float properties, and
        /// XmlSerializer reads and writes those properties as plain float attributes.
        /// </summary>
        private SecureFloat _defaultValue = new SecureFloat(0f);
        [System.Xml.Serialization.XmlAttributeAttribute("defaultValue")]
        public float defaultValue
        {
            get { return _defaultValue.Value; } 
            set { _defaultValue.Value=value; }
        }

        private SecureFloat _modValue = new SecureFloat(0f);
        [System.Xml.Serialization.XmlAttributeAttribute("modValue")]
        public float modValue
        {
            get { return _modValue.Value; }
            set { _modValue.Value = value; }
        }

        private SecureFloat _minValue = new SecureFloat(0f);
        [System.Xml.Serialization.XmlAttributeAttribute("minValue")]
        public float minValue
        {
            get { return _minValue.Value; }
            set { _minValue.Value = value; }
        }

        private SecureFloat _maxValue = new SecureFloat(0f);
        [System.Xml.Serialization.XmlAttributeAttribute("maxValue")]
        public float maxValue
        {
            get { return _maxValue.Value; }
            set { _maxValue.Value = value; }
        }

        [System.Xml.Serialization.XmlElementAttribute(typeof(ModifierApplyTypes), ElementName = "applyType")]
        public ModifierApplyTypes applyType;

        [System.Xml.Serialization.XmlAttributeAttribute("isStackable")]
        public bool isStackable;

        /// <summary>
        /// NonSerialized affects only binary serialization; XmlSerializer still maps this field to
        /// its attribute.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlAttributeAttribute("bitFlag")]
        public EnemyBitFlags bitFlag;

        [NonSerialized]
        [System.Xml.Serialization.XmlAttributeAttribute("damageBitFlag")]
        public DamageTypeBitFlags damageBitFlag;

        [NonSerialized]
        [System.Xml.Serialization.XmlArrayAttribute("damageTypes")]
        [System.Xml.Serialization.XmlArrayItemAttribute(typeof(DamageTypeSL), ElementName="damageType")]
        public DamageTypeSL[] damageTypes;

        [System.Xml.Serialization.XmlElementAttribute(typeof(NotificationSL), ElementName = "notification")]
        public NotificationSL notification;

        /// <summary>
        /// Orders by value only when both modValues are negative, putting the more negative first
        /// (this -5 against -10 returns 1); any other pair returns 1. List.Sort in Modifier uses
        /// this to choose the stack's top entry.
        /// </summary>
        public int CompareTo(object compared)
        {
            if (compared == null)
                return 1;
            
            ModifierField currentMod = compared as ModifierField;

            if (currentMod == null)
                return 1;

            if (modValue < 0.0f && currentMod.modValue < 0.0f)
            {
                if (currentMod.modValue < modValue)
                    return 1;
                else
                    return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// valueType is created here so valueType.type can be read on any field made with this
        /// constructor.
        /// </summary>
        public ModifierField()
        {
            notification = null;
            valueType = new ValueTypeSL();
        }

        /// <summary>
        /// Compares modValue, modType, isApplyToDefault, value type and applyType only; bounds,
        /// default, stackability and flags are ignored. Modifier's - operator and List.Remove match
        /// stack entries through this.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter cannot be cast to ModifierField return false.
            ModifierField p = obj as ModifierField;
            if ((System.Object)p == null)
            {
                return false;
            }

            if (this.modValue != p.modValue)
                return false;

            if (this.modType != p.modType)
                return false;

            if (isApplyToDefault != p.isApplyToDefault)
                return false;
            
            if(this.valueType.type != p.valueType.type)
                return false;

            if(this.applyType != p.applyType)
                return false;
            
            return true;   
        }

        /// <summary>
        /// Adds the enum values, the bool and modValue as a float and truncates. Fields that differ
        /// only in the fraction of modValue, such as 2.2 and 2.7 with all else equal, therefore
        /// share a hash.
        /// </summary>
        public override int GetHashCode()
        {
	        float sum = 0;
            sum += Convert.ToInt16(this.modType) + this.modValue + Convert.ToInt16(isApplyToDefault) + Convert.ToInt16(applyType) + Convert.ToInt16(this.valueType.type);
	        return (int) sum;
        }

        public static bool operator !=(ModifierField operand1, ModifierField operand2)
        {
            if ((object)operand1 == null)
            {
                return !((object)operand2 == null);
            }
            return !operand1.Equals(operand2);
        }

        /// <summary>
        /// Null-aware wrapper over Equals.
        /// </summary>
        public static bool operator ==(ModifierField operand1, ModifierField operand2)
        {
            if ((object)operand1 == null)
            {
                return (object)operand2 == null;
            }
            return operand1.Equals(operand2);
        }
    }
}
