using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Интерфейс листенера
	/// </summary>
	public interface IListener
	{
		/// <summary>
		/// Объект листенер
		/// </summary>
		object listenerObject { get; set; }

		/// <summary>
		/// Приоритет листенера. Чем выше приоритет, тем раньше он получит событие о вызове метода наблюдаемым объектом.
		/// После оповещения всех листенеров наблюдаемым объектом обработчику добавляется этот объект
		/// </summary>
		int priority { get; set; }

		/// <summary>
		/// Этот метод вызывается когда один из объектов наблюдателей вызывает с.м данного класса.
		/// </summary>
		bool OnPropogateEvent(string MethodName, params object[] arguments);
	}
}
