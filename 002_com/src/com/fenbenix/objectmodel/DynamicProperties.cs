using System.Collections.Generic;

namespace com.fenbenix.objectmodel
{
	/// <summary>
	///  Dynamic properties are the properties that doesn't depend from a class type. 
	/// </summary>
	public class DynamicProperties : IDynamicProperties
	{
		/// <summary>
		/// Plain, non-observable counterpart: no notifications and no locking.
		/// </summary>
		private Dictionary<string, object> _properties;

		/// <summary>
		/// Ctor.
		/// </summary>
		public DynamicProperties()
		{
			_properties = new Dictionary<string, object>();
		}

		/// <summary>
		/// Ctor with default source.
		/// </summary>
		/// <param name="source">Default source.</param>
		public DynamicProperties(IDictionary<string, object> source)
		{
			_properties = new Dictionary<string, object>(source);
		}

		/// <summary>
		/// Gets the value by specified property name. If property with such name doesn't exist then 
		/// the default result is returned.  
		/// </summary>
		/// <param name="propertyName">Name of property.</param>
		/// <param name="defaultResult">Default result will be returned if there is no related property.</param>
		/// <typeparam name="TResult">Result type.</typeparam>
		public TResult Get<TResult>(string propertyName, TResult defaultResult)
		{
			return (TResult)Get(propertyName, (object)defaultResult);
		}

		/// <summary>
		/// Unlike the observable version, a missing key returns the default without storing it.
		/// </summary>
		public object Get(string propertyName, object defaultResult)
		{
			object value;
			if ( !_properties.TryGetValue(propertyName, out value) )
			{
				return defaultResult;
			}
			return value;
		}

		/// <summary>
		/// Sets the specified value to the property with same name. If property doesn't exist then it is added.
		/// </summary>
		/// <param name="propertyName">Name of property.</param>
		/// <param name="newValue">New value.</param>
		public void Set(string propertyName, object newValue)
		{
			// Equivalent to the indexer assignment; null values are stored like any other.
			if ( _properties.ContainsKey(propertyName) )
			{
				_properties[ propertyName ] = newValue;
			}
			else
			{
				_properties.Add(propertyName, newValue);
			}
		}

		/// <summary>
		/// Clears all properties in inner storage.
		/// </summary>
		public void ClearProperties()
		{
			_properties.Clear();
		}

		/// <summary>
		/// Gets all values and coresponding keys.
		/// </summary>
		public virtual IEnumerable<KeyValuePair<string, object>> GetProperties()
		{
			return _properties;
		}
	}
}
