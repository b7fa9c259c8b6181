using System;

namespace com.fenbenix.td.transaction
{
	/// <summary>
	/// Делегат для обратных вызовов
	/// </summary>
	/// <param name="sender">Завршившаяся трансакция</param>
	public delegate void TransactionDelegate(ITransaction sender);

	/// <summary>
	/// Интерфейс трастакции
	/// </summary>
	public interface ITransaction
	{
		/// <summary>
		/// Обработчик успешного завершения транзакции
		/// </summary>
		event TransactionDelegate Done;

		/// <summary>
		/// Обработчик неудачной попытки
		/// </summary>
		event TransactionDelegate AttemptFailed;

		/// <summary>
		/// Уникальный идентификатор транзакции
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Является ли ошибка транзакции критической
		/// </summary>
		bool IsCritical { get; }

		/// <summary>
		/// Действие на сервере, которое инициализировало транзакцию
		/// </summary>
		ServerAction Action { get; }

		/// <summary>
		/// Тип результата выполнения транзакции
		/// </summary>
		Type ResultType { get; }

		/// <summary>
		/// Кол-во неудачных попыток до прерывания транзакции
		/// </summary>
		int MaxFailedAttempts { get; }

		/// <summary>
		/// Текущее количество неудачных попыток
		/// </summary>
		int FailedAttemptsCount { get; }

		/// <summary>
		/// Транзакция выполнена
		/// </summary>
		bool IsDone { get; }

		/// <summary>
		/// Ошибка транзакции или <c>null</c>
		/// </summary>
		Exception Error { get; }

		/// <summary>
		/// Ошибка последей попытки транзакции или <c>null</c>
		/// </summary>
		Exception LastAttemptError { get; }

		/// <summary>
		/// Возвращает результат выполнения транзакции
		/// </summary>
		/// <returns></returns>
		object GetResult();

		/// <summary>
		/// Прерывает/отменяет транзакцию
		/// </summary>
		void Abort();
	}
}
