using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Состояния игровых сессий
	/// </summary>
	[System.Serializable]
	public enum GamePlayStates
	{
		/// <summary>
		/// None is the default value of an unset field of this enum.
		/// </summary>
		None,
		/// <summary>
		/// Режим стройки башни(на указанном tile есть башни)
		/// </summary>
		BuildingTower,
		/// <summary>
		/// Режим построенной башни
		/// </summary>
		BuiltTower,
		/// <summary>
		/// Режим продажи башни
		/// </summary>
		SellTower,
		/// <summary>
		/// Режим апгрейда башни
		/// </summary>
		UpgradeTower,
		/// <summary>
		/// Режим применения чары на башне
		/// </summary>
		ApplyingEnchant,
		/// <summary>
		/// Режим применения чары на башне
		/// </summary>
		ApplyEnchant,
		/// <summary>
		/// Режим применения магии
		/// </summary>
		ApplyingMagic,
		/// <summary>
		/// Режим применения магии
		/// </summary>
		ApplyMagic,
		/// <summary>
		/// Режим применения магической бомбы
		/// </summary>
		MagicBoom,
		/// <summary>
		/// Режим показа нотифаера
		/// </summary>
		TalkNotification,
		/// <summary>
		/// Режим туториала - катсцена без ХМЛа
		/// </summary>
		CutsceneNoHUD,
		/// <summary>
		/// Режим туториала - катсцена с ХМЛом
		/// </summary>
		CutsceneHUD,

		/// <summary>
		/// AlterTower is declared last, so its integer follows every other state and adding states
		/// before it changes its value.
		/// </summary>
		AlterTower,

		SwitchToTowerMenu,
		StageNotification,
		StageSelection,
		Shop,
		MiniGame,
		FDAchievementCompleted
	}
}
