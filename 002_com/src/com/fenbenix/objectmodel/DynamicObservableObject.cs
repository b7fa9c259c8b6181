using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace com.fenbenix.objectmodel
{
	/// <summary>
	/// Observable version of <see cref="DynamicProperties"/> class. 
	/// </summary>
	public class DynamicObservableObject : ObservableObject, IDynamicProperties
	{
		protected Dictionary<string, object> _properties;

		public DynamicObservableObject()
		{
			_properties = new Dictionary<string, object>();
		}

		public DynamicObservableObject(IDictionary<string, object> source)
		{
			// The source entries are copied into a new dictionary, so later changes to the source
			// are not seen here.
			_properties = new Dictionary<string, object>(source);
		}

		/// <summary>
		/// Increments the lock.
		/// </summary>
		public override void LockNotification()
		{
			base.LockNotification();
			if ( _properties.Count > 0 )
			{
				// Nested observable values are locked together with their owner, so their
				// notifications are held for the same span.
				foreach ( object value in _properties.Values )
				{
					if ( value is ObservableObject )
					{
						( value as ObservableObject ).LockNotification();
					}
				}
			}
		}

		/// <summary>
		/// Unlike the lock path, the base method is not called here; the caller in ObservableObject
		/// is expected to handle this object's own state.
		/// </summary>
		protected override void OnUnlockNotification(bool raise)
		{
			if ( _properties.Count > 0 )
			{
				foreach ( object value in _properties.Values )
				{
					if ( value is ObservableObject )
					{
						( value as ObservableObject ).UnlockNotification(raise);
					}
				}
			}
		}

		/// <summary>
		/// Gets the value by specified property name. If property with such name doesn't exist then 
		/// the default result is stored under that name and returned.  
		/// </summary>
		/// <param name="propertyName">Name of property.</param>
		/// <param name="defaultResult">Default result will be stored and returned if there is no related property.</param>
		/// <typeparam name="TResult">Result type.</typeparam>
		public TResult Get<TResult>(string propertyName, TResult defaultResult)
		{
			// The cast throws if a stored value has a different type than TResult, for example an
			// int read as a long.
			return (TResult)Get(propertyName, (object)defaultResult);
		}

		public virtual object Get(string propertyName, object defaultResult)
		{
			object value;
			// Unlike DynamicProperties.Get, a missing key stores the default, so later reads
			// return it even if a different default is passed. No change notification is raised
			// for this insert.
			if ( !_properties.TryGetValue(propertyName, out value) )
			{
				value = defaultResult;
				_properties.Add(propertyName, value);
			}
			return value;
		}

		/// <summary>
		/// Sets the specified value to the property with same name. If property doesn't exist then it is added. Listeners are notified when the value changes.
		/// </summary>
		/// <param name="propertyName">Name of property.</param>
		/// <param name="newValue">New value.</param>
		public virtual void Set(string propertyName, object newValue)
		{
			object defaultResult;
			if ( _properties.TryGetValue(propertyName, out defaultResult) )
			{
				// Notifies only on an actual change; adding a new key always notifies.
				if ( !ValuesAreEqual(propertyName, defaultResult, newValue) )
				{
					_properties[ propertyName ] = newValue;
					OnNotifyChange(new string[]{ propertyName });
				}
			}
			else
			{
				_properties.Add(propertyName, newValue);
				OnNotifyChange(new string[]{ propertyName });
			}
		}

		/// <summary>
		/// Clears all properties in inner storage.
		/// </summary>
		public virtual void ClearProperties()
		{
			// Names are copied before clearing so listeners learn which properties were removed.
			var names = _properties.Keys.ToArray();
			_properties.Clear();
			OnNotifyChange(names);
		}

		/// <summary>
		/// Gets all values and coresponding keys.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<string, object>> GetProperties()
		{
			return _properties;
		}

		/// <summary>
		/// Reference comparison: boxed value types, such as two separately boxed equal ints,
		/// compare unequal, so setting the same number still notifies. Override per property to
		/// change this.
		/// </summary>
		public virtual bool ValuesAreEqual(string propertyName, object oldValue, object newValue)
		{
			return oldValue == newValue;
		}

		public override string ToString()
		{
			var sb = new StringBuilder("[" + GetType().Name);
			if ( _properties.Count > 0 )
			{
				foreach ( var pr in _properties )
				{
					sb.AppendLine();
					sb.Append(string.Format(" [Key = {0}, Value = {1}]", pr.Key, pr.Value));
				}
				sb.AppendLine();
			}
			sb.Append("]");

			return sb.ToString();
		}
	}

	/// <summary>
	/// Generic version of <see cref="DynamicObservableObject"/>. Each settable property with attribute '<see cref="UpdatePropertyAttribute"/>' is also a dynamic property.
	/// </summary>
	/// <typeparam name="T">Type of dynamic property handler.</typeparam>
	public class DynamicObservableObject<T> : DynamicObservableObject
	{
		private static Dictionary<string, PropertyInfo> _propertyInfoDict;

		public DynamicObservableObject()
		{
		}

		/// <summary>
		/// Runs once per closed type T: only public properties with a setter and
		/// UpdatePropertyAttribute are mapped, keyed by the attribute's name or else the property
		/// name. Duplicate keys throw here.
		/// </summary>
		static DynamicObservableObject()
		{
			var type = typeof (T);

			_propertyInfoDict = new Dictionary<string, PropertyInfo>();
			foreach ( var info in type.GetProperties() )
			{
				if ( info.GetSetMethod() != null )
				{
					if ( info.IsDefined(typeof(UpdatePropertyAttribute), true) )
					{
						var atr = info.GetCustomAttributes(typeof(UpdatePropertyAttribute), true)[0] as UpdatePropertyAttribute;
						_propertyInfoDict.Add(string.IsNullOrEmpty(atr.PropertyName) ? info.Name : atr.PropertyName, info);
					}
				}
			}
		}

		/// <summary>
		/// Mapped properties are read by reflection and ignore defaultResult; they are never stored
		/// in the dictionary.
		/// </summary>
		public override object Get(string propertyName, object defaultResult)
		{
			PropertyInfo info;
			if ( _propertyInfoDict.TryGetValue(propertyName, out info) )
			{
				return info.GetValue(this, null);
			}

			return base.Get(propertyName, defaultResult);
		}

		public override void Set(string propertyName, object newValue)
		{
			PropertyInfo info;
			if ( _propertyInfoDict.TryGetValue(propertyName, out info) )
			{
				// Assignment goes through the property setter, so any notification comes from that
				// setter, not from Set.
				info.SetValue(this, newValue, null);
				return;
			}

			base.Set(propertyName, newValue);
		}

		public override void LockNotification()
		{
			base.LockNotification();

			ObservableObject observableObject;
			foreach ( PropertyInfo pInfo in _propertyInfoDict.Values )
			{
				if ( typeof(ObservableObject).IsAssignableFrom(pInfo.PropertyType) )
				{
					observableObject = pInfo.GetValue(this, null) as ObservableObject;
					if ( observableObject != null )
					{
						observableObject.LockNotification();
					}
				}
			}
		}

		protected override void OnUnlockNotification(bool raise)
		{
			base.OnUnlockNotification(raise);

			ObservableObject observableObject;
			foreach ( PropertyInfo pInfo in _propertyInfoDict.Values )
			{
				if ( typeof(ObservableObject).IsAssignableFrom(pInfo.PropertyType) )
				{
					observableObject = pInfo.GetValue(this, null) as ObservableObject;
					if ( observableObject != null )
					{
						observableObject.UnlockNotification(raise);
					}
				}
			}
		}

		/// <summary>
		/// Mapped properties are reset to default(T) of their type, 0 for int and null for
		/// references, before the dictionary is cleared.
		/// </summary>
		public override void ClearProperties()
		{
			object defaultValue;
			foreach ( PropertyInfo info in _propertyInfoDict.Values )
			{
				Type t = info.PropertyType;
				if ( t.IsValueType )
				{
					defaultValue = Activator.CreateInstance(t);
				}
				else
				{
					defaultValue = null;
				}

				info.SetValue(this, defaultValue, null);
			}

			base.ClearProperties();
		}

		/// <summary>
		/// Mapped properties are listed first, then the stored entries; evaluation is lazy on each
		/// enumeration.
		/// </summary>
		public override IEnumerable<KeyValuePair<string, object>> GetProperties()
		{
			foreach ( var pr in _propertyInfoDict )
			{
				yield return new KeyValuePair<string, object>(pr.Key, pr.Value.GetValue(this, null));
			}
			foreach ( var innerPr in base.GetProperties() )
			{
				yield return innerPr;
			}
		} 
	}
}
