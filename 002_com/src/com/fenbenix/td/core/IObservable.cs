using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Объекты наблюдения
	/// </summary>
	public interface IObservable
	{
		/// <summary>
		/// Добавление слушателя
		/// </summary>
		/// <param name="listener"></param>
		void AddListener(object listener, int priority);

		/// <summary>
		/// Оповещение слушателей
		/// </summary>
		bool InvokeOnListeners(string MethodName, params object[] arguments);
	}
}
