using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.map
{
	/// <summary>
	/// The level's main camera settings.
	/// </summary>
	[Serializable]
	public class MapCameraSL
	{
		[XmlElement("controller")] public CameraControllerSL controller = new CameraControllerSL();
	}

	/// <summary>
	/// Settings of the camera controller; defaultAngle is the rotation the camera returns to.
	/// </summary>
	[Serializable]
	public class CameraControllerSL
	{
		[XmlAttribute("defaultAngle")] public float defaultAngle;
	}
}
