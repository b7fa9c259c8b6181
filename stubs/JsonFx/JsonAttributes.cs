// Stand-in for JsonFx.Json's attributes (JsonFx library): only the attributes the game puts on its fields; the JSON work itself goes to Newtonsoft.Json in the game's SerializeUtility.
using System;

namespace JsonFx.Json
{
	/// Names a field or property in JSON.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		public JsonNameAttribute() { }
		public JsonNameAttribute(string jsonName) { Name = jsonName; }
		public string Name { get; set; }
	}

	/// Leaves a field or property out of JSON.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class JsonIgnoreAttribute : Attribute { }
}
