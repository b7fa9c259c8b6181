using UnityEngine;
using com.fenbenix.td.utils.render;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Представляет собой интерфейс, инкапсулирующий модель и представления(View)
	/// </summary>
	public interface IMediatable
	{
		/// <summary>
		/// Activate and Deactivate are expected to toggle what isActive reports.
		/// </summary>
		void Activate();

		void Deactivate();

		GameObjectInfo info { get; set; }

		ParticlesController particlesController { get; }

		bool isActive { get; }
	}
}
