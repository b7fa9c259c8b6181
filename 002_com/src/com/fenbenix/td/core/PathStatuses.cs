using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Статусы пути
	/// </summary>
	public enum PathStatuses
	{
		/// <summary>
		/// Путь валиден
		/// </summary>
		Valid,
		/// <summary>
		/// Путь невалиден(но еще возможно создать)
		/// </summary>
		Invalid,
		/// <summary>
		/// Нужно пересчитать путь
		/// </summary>
		NeedToCalculate,
		/// <summary>
		/// Сейчас идет расчет пути
		/// </summary>
		Calculating
	}
}
