namespace com.fenbenix.td.prerequisits
{
	/// <summary>
	/// Тип выборки
	/// </summary>
	public enum SelectTypes
	{
		/// <summary>
		/// Если все элементы удовлетворяют условию
		/// </summary>
		All,
		/// <summary>
		/// Если хоть один элемент удовлетворяет условию
		/// </summary>
		Any
	}
}
