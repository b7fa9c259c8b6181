using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.firing;
using com.fenbenix.td.entities.enchants;

namespace com.fenbenix.td.firing
{
	/// <summary>
	/// Делегат для работы с деревом состояний пули
	/// </summary>
	/// <param name="bullet"></param>
	public delegate void OnHitDelegate(IShootable bullet);
}
