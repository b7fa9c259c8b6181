namespace com.fenbenix.td.prerequisits
{
	/// <summary>
	/// Типы сравнения
	/// </summary>
	public enum CompareTypes
	{
		/// <summary>
		/// равно
		/// </summary>
		Equals,
		/// <summary>
		/// меньше
		/// </summary>
		LessThen,
		/// <summary>
		/// не равно
		/// </summary>
		NotEquals,
		/// <summary>
		/// больше
		/// </summary>
		MoreThen,
		/// <summary>
		/// меньше или равно
		/// </summary>
		LessThenOrEquals,
		/// <summary>
		/// больше или равно
		/// </summary>
		MoreThenOrEquals,
		/// <summary>
		/// x => x.contains(compare)
		/// </summary>
		Contains,
		/// <summary>
		/// x => compare.contains(x)
		/// </summary>
		In,
	}
}
