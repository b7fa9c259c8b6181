/*
 * Defines one XML-loaded prerequisite of an achievement and tests it against a check value. A
 * prerequisite applies only to checks of its own category. It then matches by case-insensitive
 * string equality, by the absence of a forbidden string, or by an inclusive integer range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace com.fenbenix.td.achieve
{
	[Serializable]
	public class AchievePrereqSL
	{
		public AchievePrereqSL()
		{

		}

		[XmlAttribute("category")]
		public AchievePrereqCategories category;

		[XmlAttribute("type")]
		public AchievePrereqTypes type;

		[XmlAttribute("min")]
		public int min;
		
		[XmlAttribute("max")]
		public int max;

		[XmlAttribute("val")]
		public string val = string.Empty;

		[XmlAttribute("val_not")]
		public string valNot = string.Empty;

		/// <summary>
		/// Equals needs any incoming value to equal val. Not fails if any value equals valNot, so
		/// an empty value list passes. Between needs IntValue, which only the int constructor sets.
		/// Example: min 3, max 5 and a check of 5 gives true, but the same 5 passed as a string
		/// gives false.
		/// </summary>
		public bool Check(AchievePrereqCheck inc)
		{
			if (category != inc.Category) return false;
			if (type == AchievePrereqTypes.Equals)
			{
				foreach (string v in inc.Values)
				{
					if (String.Compare(v, val, StringComparison.InvariantCultureIgnoreCase) == 0) return true;
				}
				return false;
			}
			if (type == AchievePrereqTypes.Not)
			{
				foreach (string v in inc.Values)
				{
					if (String.Compare(v, valNot, StringComparison.InvariantCultureIgnoreCase) == 0) return false;
				}
				return true;
			}
			if (type == AchievePrereqTypes.Between)
			{
				if (!inc.IntValue.HasValue) return false;
				return (min <= inc.IntValue && max >= inc.IntValue);
			}
			return false;
		}
	}

	public class AchievePrereqCheck
	{
		public AchievePrereqCheck(AchievePrereqCategories c, string v)
		{
			Category = c;
			Values = new string[] {v};
		}

		public AchievePrereqCheck(AchievePrereqCategories c, int v)
		{
			Category = c;
			Values = new string[] { v.ToString() };
			IntValue = v;
		}

		public AchievePrereqCheck(AchievePrereqCategories c, IList<string> values)
		{
			Category = c;
			Values = values;
		}
		
		public AchievePrereqCategories Category { get; private set; }

		public IList<string> Values { get; private set; }

		public int? IntValue { get; private set; }
	}
}
