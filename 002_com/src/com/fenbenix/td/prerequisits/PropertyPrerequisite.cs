/*
 * Compares a value taken from the argument with the text held in Value. The value is the argument
 * itself when PropertyName is empty; otherwise it is a field or property found through
 * ReflectionCache. The name of the chosen type selects a numeric, string, boolean or enum
 * comparison, and Value is parsed into that kind. An exception during parsing or conversion is
 * logged as a warning and gives false. A missing member, or a type with no matching branch, also
 * gives false.
 */
using System;
using System.Reflection;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.prerequisits
{
    [Serializable]
    public class PropertyPrerequisite : BasePrerequisite
    {
        #region Constructors

        public PropertyPrerequisite()
        {
            // A condition read without a type attribute keeps this Equals default.
            CompareType = CompareTypes.Equals;
        }

        #endregion

        #region Properties

        public CompareTypes CompareType
        {
            get;
            set;
        }

        /// <summary>
        /// Value is kept as text and parsed per comparison, so the same string can stand for a
        /// number, a bool or an enum member name.
        /// </summary>
        public String Value
        {
            get;
            set;
        }

        public String PropertyName
        {
            get;
            set;
        }

        #endregion

        #region Overrides

        public override Boolean Confirm(Object args)
        {
            bool result = false;

            Type type = null;
            Object val = null;
            // With no property name, the argument's runtime type is used, or String when the
            // argument is null. With a name, the member's declared type is used.
            if (String.IsNullOrEmpty(PropertyName))
            {
                type = args != null ? args.GetType() : typeof(String);
                val = args;
            }
            else if (args != null)
            {
                // This is reached only with a non-null argument. A null argument, or a name
                // ReflectionCache doesn't resolve, leaves type null and the result false.
                MemberInfo m = ReflectionCache.GetMemberInfo(args.GetType(), PropertyName);
                if (m != null)
                {
                    if (m.MemberType == MemberTypes.Field)
                    {
                        val = (m as FieldInfo).GetValue(args);
                        // The declared type is used, so a member declared as Object goes to the
                        // default branch and fails even when it holds a number.
                        type = (m as FieldInfo).FieldType;
                    }
                    else
                    {
                        val = (m as PropertyInfo).GetValue(args, null);
                        type = (m as PropertyInfo).PropertyType;
                    }
                }
            }

            if (type != null)
            {
                try
                {
                    // Matching uses Type.Name alone, without the namespace.
                    switch (type.Name)
                    {
                        case "Byte":
                        case "Int16":
                        case "Int32":
                        case "Int64":
                        case "SByte":
                        case "UInt16":
                        case "UInt32":
                        case "UInt64":
                        case "Decimal":
                        case "Single":
                        case "Double":
                            // Both sides are compared as float. For example, Value "2.5" against
                            // an Int32 member holding 3 makes MoreThen true. A null Value makes
                            // Single.Parse throw, which ends in false.
                            float p = Single.Parse(Value);
                            float v = Convert.ToSingle(val);
                            switch (CompareType)
                            {
                                case CompareTypes.Equals:
                                    return v == p;
                                case CompareTypes.NotEquals:
                                    return v != p;
                                case CompareTypes.LessThen:
                                    return v < p;
                                case CompareTypes.MoreThen:
                                    return v > p;
                                case CompareTypes.LessThenOrEquals:
                                    return v <= p;
                                case CompareTypes.MoreThenOrEquals:
                                    return v >= p;
                                default:
                                    return false;
                            }
                        case "BuildString":
                        case "String":
                            String pp;
                            if (val == null)
                            {
                                pp = "{null}";
                            }
                            else
                            {
                                // A null value becomes the marker {null}, so Equals with Value
                                // {null} holds for a null string. BuildString values are compared
                                // through their ToString text.
                                pp = val.ToString();
                            }

                            switch (CompareType)
                            {
                                case CompareTypes.Equals:
                                    // String.Compare with two arguments is case-sensitive and
                                    // culture-sensitive, so the ordering comparisons follow the
                                    // current culture.
                                    return String.Compare(pp, Value) == 0;
                                case CompareTypes.NotEquals:
                                    return String.Compare(pp, Value) != 0;
                                case CompareTypes.LessThen:
                                    return String.Compare(pp, Value) < 0;
                                case CompareTypes.MoreThen:
                                    return String.Compare(pp, Value) > 0;
                                case CompareTypes.LessThenOrEquals:
                                    return String.Compare(pp, Value) <= 0;
                                case CompareTypes.MoreThenOrEquals:
                                    return String.Compare(pp, Value) >= 0;
                                // Contains tests whether the value holds Value as a substring; for
                                // example, "Air_tower" contains "tower". A null value never
                                // passes.
                                case CompareTypes.Contains:
                                    if (val == null)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        return pp.Contains(Value);
                                    }
                                case CompareTypes.In:
                                    // In reverses the test: the value must occur inside Value. For
                                    // example, Value "a,b,c" accepts "b".
                                    return Value.Contains(pp);
                                default:
                                    return false;
                            }
                        case "Boolean":
                            // The member value is read back from its ToString text. A null value
                            // throws here, which is caught and gives false.
                            bool bb = Boolean.Parse(val.ToString());
                            bool vb = Boolean.Parse(Value);
                            switch (CompareType)
                            {
                                case CompareTypes.Equals:
                                    return bb == vb;
                                case CompareTypes.NotEquals:
                                    return bb != vb;
                                // False is ordered before true. MoreThen holds only for true
                                // against false, and LessThen only for false against true.
                                // LessThenOrEquals holds whenever the value is false, and
                                // MoreThenOrEquals whenever it is true.
                                case CompareTypes.MoreThen:
                                    return bb && !vb;
                                case CompareTypes.LessThen:
                                    return !bb && vb;
                                case CompareTypes.LessThenOrEquals:
                                    return !bb;
                                case CompareTypes.MoreThenOrEquals:
                                    return bb;
                                default:
                                    return false;
                            }
                        default:
                            // Enum members are compared by integer value, with Value given as a
                            // member name or a number. If Value names a member worth 2 and the
                            // member holds 3, MoreThen is true.
                            if (type.IsEnum)
                            {
                                int pi = (int)Enum.Parse(type, Value);
                                int vi = (int)val;
                                switch (CompareType)
                                {
                                    case CompareTypes.Equals:
                                        return vi == pi;
                                    case CompareTypes.NotEquals:
                                        return vi != pi;
                                    case CompareTypes.LessThen:
                                        return vi < pi;
                                    case CompareTypes.MoreThen:
                                        return vi > pi;
                                    case CompareTypes.LessThenOrEquals:
                                        return vi <= pi;
                                    case CompareTypes.MoreThenOrEquals:
                                        return vi >= pi;
                                    default:
                                        return false;
                                }
                            }
                            // A type with no branch above, including any non-enum type, leaves the
                            // result false.
                            break;
                    }
                }
                catch (Exception exc)
                {
                    // Any exception in parsing, conversion or member access counts as a failed
                    // check after logging.
                    Logger.LogWarning("Confirm error (return false): " + exc.ToString());
                }
            }

            return result;
        }
        #endregion
    }
}
