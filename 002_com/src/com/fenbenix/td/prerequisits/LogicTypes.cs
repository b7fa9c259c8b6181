namespace com.fenbenix.td.prerequisits
{
	/// <summary>
	/// Тип логического отношения
	/// </summary>
	public enum LogicTypes
	{
		/// <summary>
		/// x && y
		/// </summary>
		AND,
		/// <summary>
		/// x || y
		/// </summary>
		OR,
		/// <summary>
		/// x ^ y
		/// </summary>
		XOR
	}
}
