using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
	/// <summary>
	/// Тип поля иследуемого объекта, для модифицирования
	/// </summary>
	[Serializable]
	public enum ModifierFieldTypes
	{
		/// <summary>
		/// Неизвестное
		/// </summary>
		[XmlEnum("Unknown")]
		Unknown,
		/// <summary>
		/// Количество здоровья(с врагами)
		/// </summary>
		[XmlEnum("Health")]
		Health,
		/// <summary>
		/// Дистанция дейтсвия(с башнями)
		/// </summary>
		[XmlEnum("FireRange")]
		FireRange,
		/// <summary>
		/// Скорость ведения огня(с башнями)
		/// </summary>
		[XmlEnum("FireRate")]
		FireRate,
		/// <summary>
		/// Дистанция полета cнаряда/Дистанция полная пути(с башнями)
		/// </summary>
		[XmlEnum("BulletFlyDistance")]
		BulletFlyDistance,
		/// <summary>
		/// Количество снарадя пробитых снарядом
		/// </summary>
		[XmlEnum("BulletHitsAmount")]
		BulletHitsAmount,
		/// <summary>
		/// Радиус конуса(с башнями)
		/// </summary>
		[XmlEnum("ConeRadius")]
		ConeRadius,
		/// <summary>
		/// Cкорость(с врагами)
		/// </summary>
		[XmlEnum("Speed")]
		Speed,
		/// <summary>
		/// Количество жизней(за стенами)
		/// </summary>
		[XmlEnum("Lives")]
		Lives,
		/// <summary>
		/// Бонус монет
		/// </summary>
		[XmlEnum("Gold")]
		Gold,
		/// <summary>
		/// Бонус врагов
		/// </summary>
		[XmlEnum("EnemyType")]
		EnemyType,
		/// <summary>
		/// Количество выстреливаемых снарядов(с башнями)
		/// </summary>
		[XmlEnum("ShootCount")]
		ShootCount,
		/// <summary>
		/// Кулдаун(с башнями)
		/// </summary>
		[XmlEnum("Cooldown")]
		Cooldown,
		/// <summary>
		/// Тряска камерой
		/// </summary>
		[XmlEnum("ShakeCamera")]
		ShakeCamera,
		/// <summary>
		/// Прайм(Победный прайм?)
		/// </summary>
		[XmlEnum("Prime")]
		Prime,
		/// <summary>
		/// Приоритет атаки
		/// </summary>
		[XmlEnum("AttackPriority")]
		AttackPriority,
		/// <summary>
		/// Количество тотемов силы
		/// </summary>
		[XmlEnum("DemonTotemsCount")]
		DemonTotemsCount,
		/// <summary>
		/// Типы повреждений
		/// </summary>
		[XmlEnum("DamageType")]
		DamageType,
		/// <summary>
		/// цена слияния
		/// </summary>
		[XmlEnum("FusePrice")]
		FusePrice,
		/// <summary>
		/// цена эволюции
		/// </summary>
		[XmlEnum("EvolPrice")]
		EvolPrice,
		/// <summary>
		/// цена карты
		/// </summary>
		[XmlEnum("CardPrice")]
		CardPrice,
		/// <summary>
		/// цена башни
		/// </summary>
		[XmlEnum("TowerPrice")]
		TowerPrice
	}
}
