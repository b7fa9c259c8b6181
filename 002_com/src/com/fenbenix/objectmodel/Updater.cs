/*
 * Applies difference-tree nodes to objects by reflection, either updating an existing value or
 * building a new one. Each type gets one Updater, kept in a static cache. Its scheme is chosen
 * once from the type, and it precomputes updaters for its named members, so nested values recurse
 * through their own cached updaters. UpdateOrParse dispatches on the scheme. A node whose action
 * is Remove yields the type's default, and any failure is wrapped once in UpdaterException naming
 * the node where it happened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using com.fenbenix.td.level;
using com.fenbenix.td.utils;

namespace com.fenbenix.objectmodel
{
	public class Updater
	{
		private enum UpdateSchemes
		{
			Object,
			Convert,
			Enum,
			Array,
			List,
			Dynamic,
			Updatable,
			LevelSL,
            SecureInt,
            SecureFloat,
		}

		private Type _targetType;
		private Type _elementType;
		private UpdateSchemes _scheme;

		/// <summary>
		/// Maps a node name to the updater for the member it sets; filled for the Object and
		/// Dynamic schemes only.
		/// </summary>
		private Dictionary<string,Updater> _propertyUpdaters;
		private Dictionary<string,MemberInfo> _memberInfoDict;

		private Updater(Type targetType)
		{
			// Must be set before GetSheme, whose IList test reads this field.
			_targetType = targetType;
			_cache.Add(targetType, this);

			_scheme = GetSheme(targetType);

			switch (_scheme)
			{
				case UpdateSchemes.Dynamic:
				{
					_propertyUpdaters = new Dictionary<string, Updater>();
					
					PropertyInfo[] pArray = _targetType.GetProperties();
					if (pArray.Length > 0)
					{
						foreach(PropertyInfo p in pArray)
						{
							// Only the first UpdatePropertyAttribute on a property is used, and
							// properties without one are not mapped. A name that is already mapped
							// makes Add throw, and GetUpdater then drops this half-built entry
							// from the cache.
							var attrib = p.GetCustomAttributes(typeof (UpdatePropertyAttribute), true);
							foreach (UpdatePropertyAttribute a in attrib)
							{
								_propertyUpdaters.Add((string.IsNullOrEmpty(a.PropertyName) ? p.Name : a.PropertyName), GetUpdater((a.PropertyType == null) ? p.PropertyType : a.PropertyType));
								break;
							}
						}
					}
					
					// Class-level entries add names that have no property of their own, each
					// parsed with its declared type.
					object[] aAttrib = _targetType.GetCustomAttributes(typeof (UpdateHidePropertyAttribute), true);
					foreach (UpdateHidePropertyAttribute a in aAttrib)
					{
						_propertyUpdaters.Add(a.PropertyName, GetUpdater(a.PropertyType));
					}
				} break;

				case UpdateSchemes.Array:
				{
					_elementType = _targetType.GetElementType();
				} break;

				case UpdateSchemes.List:
				{
					if (_targetType.IsGenericType)
						_elementType = _targetType.GetGenericArguments()[0];
					else
						_elementType = typeof(object);
				} break;

				case UpdateSchemes.Object:
				{
					_propertyUpdaters = new Dictionary<string, Updater>();
					_memberInfoDict = new Dictionary<string, MemberInfo>();

					PropertyInfo[] pi = _targetType.GetProperties();
					// Only properties with a public setter are mapped, under the attribute's name
					// if it gives one. Every public field is mapped by its own name. A name used
					// twice makes Add throw.
					foreach (PropertyInfo p in pi)
					{
						if (p.GetSetMethod() != null)
						{
							if (p.IsDefined(typeof (UpdatePropertyAttribute), true))
							{
								UpdatePropertyAttribute attr = p.GetCustomAttributes(typeof (UpdatePropertyAttribute), true)[0] as UpdatePropertyAttribute;

								_memberInfoDict.Add(string.IsNullOrEmpty(attr.PropertyName) ? p.Name : attr.PropertyName, p);

								_propertyUpdaters.Add(string.IsNullOrEmpty(attr.PropertyName) ? p.Name : attr.PropertyName,
								                      GetUpdater((attr.PropertyType == null)
								                                 	? p.PropertyType
								                                 	: attr.PropertyType));
							}
							else
							{
								_memberInfoDict.Add(p.Name, p);
								_propertyUpdaters.Add(p.Name, GetUpdater(p.PropertyType));
							}
						}
					}

					FieldInfo[] fi = _targetType.GetFields();
					foreach (FieldInfo f in fi)
					{
						_memberInfoDict.Add(f.Name, f);
						_propertyUpdaters.Add(f.Name, GetUpdater(f.FieldType));
					}
				} break;
			}
		}

		private static Dictionary<Type, Updater> _cache = new Dictionary<Type, Updater>();

		public static Updater GetUpdater(Type forType)
		{
			Updater u;
			if (!_cache.TryGetValue(forType, out u))
			{
				// The constructor caches itself before calling GetUpdater for member types, so a
				// type reaching itself through its members gets the cached instance.
				try
				{
					u = new Updater(forType);
				}
				catch
				{
					// Removes the half-built entry the constructor cached, so a later call tries
					// again instead of getting an incomplete updater.
					_cache.Remove(forType);
					throw;
				}
			}
			
			return u;
		}

		/// <summary>
		/// Update merges into oldValue where the scheme allows; Parse passes null, so a new value
		/// is built.
		/// </summary>
		public static T Update<T>(DifferenceTreeNode node, T oldValue)
		{
			Updater u = GetUpdater(typeof (T));
			return ((T)(u.UpdateOrParse(node, oldValue)));
		}

		public static T Parse<T>(DifferenceTreeNode node)
		{
			Updater u = GetUpdater(typeof (T));
			return ((T)(u.UpdateOrParse(node, null)));
		}

		private Updater GetPropertyUpdater(string propertyName)
		{
			Updater u;
			// Names with no mapped member fall back to the string updater, so a Dynamic object
			// stores unknown entries as strings.
			if (!_propertyUpdaters.TryGetValue(propertyName, out u))
				u = GetUpdater(typeof(string));

			return u;
		}

		private UpdateSchemes GetSheme(Type targetType)
		{
			// The order of these tests decides the scheme when a type fits more than one. For
			// example, a string has a primitive type code and is converted, while List<int> falls
			// through to List.
			if (targetType.IsArray) return UpdateSchemes.Array;
			if (targetType.IsEnum) return UpdateSchemes.Enum;

		    if (typeof (SecureInt32) == targetType) return UpdateSchemes.SecureInt;
		    if (typeof (SecureFloat) == targetType) return UpdateSchemes.SecureFloat;
			if (typeof(IUpdatable).IsAssignableFrom(targetType)) return UpdateSchemes.Updatable;
			if (typeof(LevelSL).IsAssignableFrom(targetType)) return UpdateSchemes.LevelSL;
			if (typeof(IDynamicProperties).IsAssignableFrom(targetType)) return UpdateSchemes.Dynamic;

		    TypeCode code = Type.GetTypeCode(targetType);
			if (code != TypeCode.Empty && code != TypeCode.Object) return UpdateSchemes.Convert;

			if (typeof(IList).IsAssignableFrom(_targetType)) return UpdateSchemes.List;

			return UpdateSchemes.Object;
		}

		public object UpdateOrParse(DifferenceTreeNode node, object oldValue)
		{
            try
            {
                // Remove gives the type's default whatever the scheme: zero-valued for value
                // types, null otherwise.
                if (node.Action == NodeActions.Remove)
                {
                    return _targetType.IsValueType ? Activator.CreateInstance(_targetType) : null;
                }

                switch (_scheme)
                {
                    case UpdateSchemes.Convert:
                        return UpdateChangeTypes(node, oldValue);
                    case UpdateSchemes.Updatable:
                        return UpdateByInterface(node, oldValue);
                    case UpdateSchemes.LevelSL:
                        return LevelSL.Parse(node);
                    case UpdateSchemes.Array:
                        return UpdateArray(node, oldValue);
                    case UpdateSchemes.List:
                        return UpdateList(node, oldValue);
                    case UpdateSchemes.Dynamic:
                        return UpdateDynamic(node, oldValue);
                    case UpdateSchemes.Enum:
                        return UpdateEnum(node, oldValue);
                    case UpdateSchemes.SecureInt:
                        return UpdateSecureInt(node, oldValue);
                    case UpdateSchemes.SecureFloat:
                        return UpdateSecureFloat(node, oldValue);
                    default:
                        return UpdateObject(node, oldValue);
                }
            }
            catch (Exception e)
            {
                // An UpdaterException from a nested node is passed on unchanged, so the message
                // names the innermost failing node rather than each parent.
                if (e is UpdaterException) throw e;
                throw new UpdaterException(node, e);

            }
		}

		private object UpdateChangeTypes(DifferenceTreeNode node, object oldValue)
		{
			object ret = oldValue;
			try
			{
				// Invariant culture means "3.5" parses as 3.5 on any device locale. Text that
				// cannot convert is logged and the old value is kept, which is null when parsing.
				ret = Convert.ChangeType(node.Data, _targetType, CultureInfo.InvariantCulture);
			}
			catch (Exception e)
			{
				Logger.LogError(e.Message);
			}
			return ret;
		}

        /// <summary>
        /// oldValue is ignored; text that is not a valid number throws and is wrapped by
        /// UpdateOrParse.
        /// </summary>
        private object UpdateSecureInt(DifferenceTreeNode node, object oldValue)
        {
            return new SecureInt32(Int32.Parse(node.Data, CultureInfo.InvariantCulture));
        }
        private object UpdateSecureFloat(DifferenceTreeNode node, object oldValue)
        {
            return new SecureFloat(Single.Parse(node.Data, CultureInfo.InvariantCulture));
        }
        
		private object UpdateByInterface(DifferenceTreeNode node, object oldValue)
		{
			object ret;
			// The existing instance is kept and changed in place by its own UpdateFrom; a new one
			// needs a parameterless constructor.
			if (oldValue == null)
				ret = Activator.CreateInstance(_targetType);
			else
				ret = oldValue;

			(ret as IUpdatable).UpdateFrom(node);

			return ret;
		}

		private object UpdateArray(DifferenceTreeNode node, object oldValue)
		{
			Updater elUpdater = GetUpdater(_elementType);
			// Always builds a new array sized to the child count, with each element parsed from
			// scratch, so arrays are replaced, never merged; no children gives an empty array.
			Array arr = Array.CreateInstance(_elementType, (node.ChildCount));

			if (node.ChildCount > 0)
			{
				for (int i = 0; i < node.ChildCount; i++)
				{
					arr.SetValue(elUpdater.UpdateOrParse(node.Children[i], null), i);
				}
			}

			return arr;
		}

		private object UpdateList(DifferenceTreeNode node, object oldValue)
		{
			Updater elUpdater = GetUpdater(_elementType);

			IList list;
			if (oldValue == null)
				list = (Activator.CreateInstance(_targetType) as IList);
			else
				list = (oldValue as IList);

			// The list instance is kept, but its contents are cleared and rebuilt from the
			// children, so element updates never merge.
			list.Clear();
			if (node.ChildCount > 0)
			{
				for (int i = 0; i < node.ChildCount; i++)
				{
					list.Add(elUpdater.UpdateOrParse(node.Children[i], null));
				}
			}

			return list;
		}

		private object UpdateDynamic(DifferenceTreeNode node, object oldValue)
		{
			bool needToCreate = (oldValue == null);
			IDynamicProperties obj = (needToCreate) ? Activator.CreateInstance(_targetType) as IDynamicProperties : oldValue as IDynamicProperties;
			
			// Set, or a new object, replaces every property. Otherwise only the named children
			// change, each merged with its current value, and the rest are left as they are.
			if (node.Action == NodeActions.Set || needToCreate)
			{
				

				obj.ClearProperties();

				if (node.ChildCount > 0)
				{
					foreach (DifferenceTreeNode c in node.Children)
					{
						obj.Set(c.Name, GetPropertyUpdater(c.Name).UpdateOrParse(c, null));
					}
				}
			}
			else
			{
				

				if (node.ChildCount > 0)
				{
					foreach (DifferenceTreeNode c in node.Children)
					{
						obj.Set(c.Name, GetPropertyUpdater(c.Name).UpdateOrParse(c, obj.Get(c.Name, null)));
					}
				}
			}

			return obj;
		}

		private object UpdateEnum(DifferenceTreeNode node, object oldValue)
		{
			// Enum.Parse accepts a member name or a numeric string and is case-sensitive.
			return Enum.Parse(_targetType, node.Data);
		}

		private object UpdateObject(DifferenceTreeNode node, object oldValue)
		{
			MemberInfo memberInfo;
			// Set, like a missing old value, starts from a fresh instance, so members absent from
			// the node take their defaults. Otherwise each known member is updated against its
			// current value. Child names with no mapped member are skipped.
			bool needToCreate = (oldValue == null) || (node.Action == NodeActions.Set);
			object result = (needToCreate) ? Activator.CreateInstance(_targetType) : oldValue;

			if (node.ChildCount > 0)
			{
				if (needToCreate)
				{
					foreach (DifferenceTreeNode c in node.Children)
					{
						if (_memberInfoDict.TryGetValue(c.Name, out memberInfo))
						{
							if (memberInfo is PropertyInfo)
							{
								PropertyInfo pi = memberInfo as PropertyInfo;
								pi.SetValue(result, GetPropertyUpdater(c.Name).UpdateOrParse(c, null), null);
							}
							else
							{
								FieldInfo fi = memberInfo as FieldInfo;
								fi.SetValue(result, GetPropertyUpdater(c.Name).UpdateOrParse(c, null));
							}
						}
					}
				}
				else
				{
					foreach (DifferenceTreeNode c in node.Children)
					{
						if (_memberInfoDict.TryGetValue(c.Name, out memberInfo))
						{
							if (memberInfo is PropertyInfo)
							{
								PropertyInfo pi = memberInfo as PropertyInfo;
								pi.SetValue(result, GetPropertyUpdater(c.Name).UpdateOrParse(c, pi.GetValue(result, null)), null);
							}
							else
							{
								FieldInfo fi = memberInfo as FieldInfo;
								fi.SetValue(result, GetPropertyUpdater(c.Name).UpdateOrParse(c, fi.GetValue(result)));
							}
						}
					}
				}
			}

			return result;
		}
	}
}
