using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.firing;
using com.fenbenix.td.entities.enchants;

namespace com.fenbenix.td.firing
{
	/// <summary>
	/// Делегат для работы с деревом состояний пули. При телепорте пули, в случае если пуля не долетела до цели.
	/// </summary>
	/// <param name="bullet"></param>
	public delegate void OnMissDelegate(IShootable bullet);
}
