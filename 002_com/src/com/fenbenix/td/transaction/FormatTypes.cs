/*
 * Payload formats: Json is 0, Xml is 1 and Object is 2.
 */
using System;

namespace com.fenbenix.td.transaction
{
	public enum FormatTypes
	{
		Json,
		Xml,
		Object
	}
}
