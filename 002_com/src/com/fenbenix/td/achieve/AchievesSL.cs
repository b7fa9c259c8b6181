/*
 * Holds the XML-loaded list of achievements and looks them up by key or by category, through
 * dictionaries built lazily from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.achieve
{
	[Serializable]
	public class AchievesSL
	{
		public AchievesSL()
		{

		}
		[XmlAttribute("name")]
		public string name;

		[XmlArray("data")]
		[XmlArrayItem(Type = typeof(AchieveSL), ElementName = "achieve")]
		public AchieveSL[] achieves;

		[XmlIgnore]
		[JsonIgnore]
		private Dictionary<AchieveCategories, AchieveSL[]> _categoryDict;

		[XmlIgnore]
		[JsonIgnore]
		public Dictionary<AchieveCategories, AchieveSL[]> CategoryDict 
		{ 
			get 
			{ 
				if (_categoryDict == null) FillDictionaries();
				return _categoryDict; 
			} 
		}

		[XmlIgnore]
		[JsonIgnore]
		public Dictionary<string, AchieveSL> _achieveDict;

		[XmlIgnore]
		[JsonIgnore]
		public Dictionary<string, AchieveSL> AchieveDict 
		{ 
			get 
			{ 
				if (_achieveDict == null) FillDictionaries();
				return _achieveDict; 
			} 
		}

		public AchieveSL GetAchieveOrNull(string key)
		{
			AchieveSL ret;
			if (AchieveDict.TryGetValue(key, out ret)) return ret;
			return null;
		}

		/// <summary>
		/// Returns null, not an empty array, for a category with no achievements.
		/// </summary>
		public AchieveSL[] GetAchieves(AchieveCategories cat)
		{
			AchieveSL[] ret;
			if (CategoryDict.TryGetValue(cat, out ret)) return ret;
			return null;
		}

		/// <summary>
		/// Builds both lookups together on first use of either, so later changes to achieves are
		/// not seen. A repeated key makes ToDictionary throw. Grouping keeps each category's
		/// achievements in list order.
		/// </summary>
		private void FillDictionaries()
		{
			_achieveDict = achieves.ToDictionary(a => a.key);
			_categoryDict = achieves.GroupBy(a => a.category).ToDictionary(g => g.Key, g=> g.ToArray());
		}
	}
}
