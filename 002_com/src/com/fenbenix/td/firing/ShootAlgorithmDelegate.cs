using com.fenbenix.td.core;
using com.fenbenix.td.entities;

namespace com.fenbenix.td.firing
{
	/// <summary>
	/// Делегат для выбора алгоритма стрельбы
	/// </summary>
	/// <param name="bullet"></param>
	public delegate void ShootAlgorithmDelegate(IShootable bullet);
}
