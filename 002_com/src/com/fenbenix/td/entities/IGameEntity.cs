/*
 * Game entity contract built on IMediatable. It exposes its modifier and ability components,
 * applies and removes modifiers, and holds a set of IGameEntityComponent parts.
 */
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;

namespace com.fenbenix.td.entities
{
	/// <summary>
	/// Интерфейс игровой сущности
	/// </summary>
	public interface IGameEntity : IMediatable
	{
		string entityType { get; }

		ModifierComponent modifierComponent { get; }

		AbilityComponent abilityComponent { get; }

		void ApplyGameEntityModifier(Modifier modifier, bool replace);

		void UnapplyGameEntityModifier(Modifier modifier);

		bool AddEntityComponent(IGameEntityComponent component);

		void RemoveEntityComponent(IGameEntityComponent component);

		/// <summary>
		/// T must be a class that implements IGameEntityComponent.
		/// </summary>
		T LookupComponentByType<T>() where T: class, IGameEntityComponent;

		void ResetEntity();
	}
}
