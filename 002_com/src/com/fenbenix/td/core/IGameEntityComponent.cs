/*
 * Contract for a part attached to an IGameEntity owner under a name, with a registration flag and
 * a reset.
 */
using com.fenbenix.td.entities;

namespace com.fenbenix.td.core
{
	public interface IGameEntityComponent
	{
		IGameEntity Owner{get; set;}
		string Name { get; set;}
		bool IsRegistered { get; set; }

		void Register(IGameEntity owner, string name);

		void Unregister();

		void Reset();
	}
}
