using System;
using System.Xml.Serialization;
using UnityEngine;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// A position (or Euler angles) written as x, y, z attributes.
	/// </summary>
	[Serializable]
	public class PositionSL
	{
		[XmlAttribute("x")] public float x;
		[XmlAttribute("y")] public float y;
		[XmlAttribute("z")] public float z;

		public Vector3 GetPosition()
		{
			return new Vector3(x, y, z);
		}
	}
}
