using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.entities.enchants;

namespace com.fenbenix.td.entities.enchants
{
	/// <summary>
	/// Интерфейс определяет возомжность применения/установки/алтернейта на башню чар
	/// </summary>
	public interface IEnchantable: IGameEntity
	{
		/// <summary>
		/// Holds the enchant currently applied to this entity.
		/// </summary>
		BaseEnchantEntity appliedEnchant { get; set; }

		/// <summary>
		/// Определяет, можно ли применить чару на башню
		/// </summary>
		/// <param name="enchantType"></param>
		/// <returns></returns>
		bool AbleToApplyEnchantWithType(Cards enchantType);

		/// <summary>
		/// Checks a specific enchant instance, while AbleToApplyEnchantWithType checks by card type
		/// alone.
		/// </summary>
		bool AbleToApplyEnchant(BaseEnchantEntity enchant);
	}
}
