using com.fenbenix.td.core;
using UnityEngine;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.entities;
using System.Collections.Generic;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.affecting.abilities;

namespace com.fenbenix.td.firing
{
	/// <summary>
	/// Дочерний снаряд. Все дочерние снаряды являются основой для всех дальнобойных атак. Как правило, он имеет
	/// список свойств от атакующей его сущности. Бои игровых сущностей , согласно курсу §игровая логика§,
	/// разделены на два этапа : § атака§ и § урон§ . На этапе атаки , параметры объекта игровой сущности
	/// соответствуют созданию данного параметра , используя параметры на момент абака. Аналогично и на этапе урона.
	/// </summary>
	public interface IShootable: IMediatable, IReusable
	{
		/// <summary>
		/// Attack-time parameters are passed in here, so the projectile keeps the modifier and
		/// abilities as they were at the moment of the shot.
		/// </summary>
		void InitializeWithTargetAndModifier(GameEntity target, Modifier modifier, List<IAbility> abilities, ShootAlgorithmDelegate shootAlgorithm, Vector3 pTargetPoint);

		GameEntity currentTarget{ get; }

		/// <summary>
		/// OnShooted and OnHitted mark the projectile's shot and hit stages in turn.
		/// </summary>
		void OnShooted();

		void OnHitted();

		Vector3 spawnPosition { get; set; }

		float bulletSpeed { get; set; }

		float distanceToHit { get; set; }

		/// <summary>
		/// parentShooter is the entity that fired the projectile, as opposed to currentTarget.
		/// </summary>
		GameEntity parentShooter { get; set; }

		Vector3 targetPoint { get; }
	}
}
