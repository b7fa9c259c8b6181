using UnityEngine;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Состояния игровой сессии
	/// </summary>
	[System.Serializable]
	public enum GameStates
	{
		/// <summary>
		/// None is the default value; order sets the integer of each state, so append new states
		/// rather than insert.
		/// </summary>
		None, 

		SelectingLevel,

		Loading,
		Loaded,

		Initializing,
		Initialized,

		Ready,

		Start,

		Pause,

		Stop,
		/// <summary>
		/// Состояние перезагрузки все игры (может быть как без перегрузки сцены так и с перегрузкой сцены)
		/// Предпологается, что все сцены грузятся одним блоком и задачи, необходимые для интерактива задаются заранее. 
		/// Это необходимо например для перезапуска уровня
		/// </summary>
		Reset, 

		GameOver,
		Lose,
		Win,
		/// <summary>
		/// Для совместимости со старым движком
		/// </summary>
		Play,
		/// <summary>
		/// Для совместимости со старым движком
		/// </summary>
		Resume,
		/// <summary>
		/// Для совместимости со старым движком
		/// </summary>
		Exit,

		Login,
		Continue,
		FirstPause,
		SettingsClosed,
		Dialog,
		BossFightStart,
		BossFightEnd,
		EndLevel,
		SessionSuccess,
		SessionFailed,

		DEFAULT,
		LEAVED,
		DIED
	}
}
