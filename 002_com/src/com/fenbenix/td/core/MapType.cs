using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Тип карты(сетка, spatial). Данынй тип добавлен для того, чтобы например вместо графов смежности можно
	/// использовать spatial деревья. Другое новшество это редакторское размещения точек в нужных местах на карте
	/// Экспериментальная фишка
	/// </summary>
	[Serializable]
	public enum MapType
	{
		/// <summary>
		/// XmlEnum text is what level data must contain; renaming the member keeps data readable
		/// only while this attribute stays the same.
		/// </summary>
		[XmlEnum("Grid")]
		Grid,
		[XmlEnum("Spatial")]
		Spatial
	}
}
