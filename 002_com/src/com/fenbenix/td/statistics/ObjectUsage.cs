/*
 * Per-session usage counters for a deck card. ObjectUsage counts uses of its target, and
 * TowerUsage adds counters for sells and for upgrades to levels 1 and 2. The counters serialize as
 * XML attributes and the target as an element. Each Clone copies the counters and shares the
 * target reference.
 */
namespace com.fenbenix.td.statistics
{
	using System;
	using System.Xml.Serialization;

	public class ObjectUsage<T> : ICloneable where T : class
	{
		[XmlElement("target")]
		public T target = null;
		[XmlAttribute("count")]
		public int count = 0;

		public ObjectUsage() { }

		public virtual object Clone()
		{
			return new ObjectUsage<T>
			{
				target = target,
				count = count,
			};
		}
	}

	public class TowerUsage : ObjectUsage<com.fenbenix.td.model.Card>
	{
		[XmlAttribute("sell")]
		public int sell = 0;
		[XmlAttribute("up1")]
		public int up1 = 0;
		[XmlAttribute("up2")]
		public int up2 = 0;

		public TowerUsage() : base() { }

		public override object Clone()
		{
			return new TowerUsage
			{
				target = this.target,
				count = this.count,
				sell = this.sell,
				up1 = this.up1,
				up2 = this.up2,
			};
		}
	}

}
