/*
 * Describes one XML-loaded achievement with its rewards and prerequisites, and decides whether a
 * reported event qualifies for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using JsonFx.Json;

namespace com.fenbenix.td.achieve
{
	[Serializable]
	public class AchieveSL
	{
		public AchieveSL()
		{

		}

		[XmlAttribute("locId")]
		public string locId;
		
		[XmlAttribute("key")]
		public string key = string.Empty;
		
		[XmlAttribute("category")]
		public AchieveCategories category;
		
		[XmlAttribute("title")]
		public string title = string.Empty;
		
		[XmlAttribute("targetCount")]
		public int targetCount;

		[XmlAttribute("icon")]
		public string icon = string.Empty;

		[XmlAttribute("weight")]
		public int weight;

		[XmlAttribute("rewardXP")]
		public int rewardXP;

		[XmlAttribute("rewardGold")]
		public int rewardGold;

		[XmlAttribute("rewardSilver")]
		public int rewardSilver;
		
		[XmlAttribute("bg")]
		public int bg = 1;
		
		[XmlAttribute("description")]
		public string description = string.Empty;

		[XmlArray("prereqs")]
		[XmlArrayItem(Type = typeof(AchievePrereqSL), ElementName = "prereq")]
		public AchievePrereqSL[] prereqs;


		[XmlIgnore]
		[JsonIgnore]
		private List<AchievePrereqSL> _prereqList;

		/// <summary>
		/// Built once from prereqs on first read, so later changes to the array are not reflected.
		/// GetPrereq reads the array and does not see entries added through AddPrereq.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public List<AchievePrereqSL> PrereqList 
		{ 
			get 
			{ 
				// Stays null when prereqs is null, so AddPrereq needs prereqs to be
				// set.
				if (_prereqList == null && prereqs != null) _prereqList = prereqs.ToList();
				return _prereqList; 
			} 
		}

		public void AddPrereq()
		{
			this.PrereqList.Add(new AchievePrereqSL());
		}

		/// <summary>
		/// The category must match, then every prerequisite needs at least one check that satisfies
		/// it, so an empty check array fails any prerequisite. A Not prerequisite rejects at once
		/// when a check of its category fails it, meaning that check holds the forbidden value.
		/// Example: a Not prerequisite with valNot boss, against a same-category check holding
		/// Boss, returns false.
		/// </summary>
		public bool Qualify(AchieveCategories checkCategory, AchievePrereqCheck[] checkPrereqs)
		{
			if (category != checkCategory) return false;
			if (PrereqList == null) return true;

			for (int i = 0; i < PrereqList.Count; i++)
			{
				bool ok = false;
				for (int z = 0; z < checkPrereqs.Length; z++)
				{
					if (PrereqList[i].Check(checkPrereqs[z]))
					{
						ok = true;
						break;
					}
					if (PrereqList[i].type == AchievePrereqTypes.Not && PrereqList[i].category == checkPrereqs[z].Category) return false;
				}
				if (!ok) return false;
			}
			return true;
		}

		public AchievePrereqSL GetPrereq(AchievePrereqCategories prereqCategory)
		{
			if (prereqs == null) return null;
			foreach (AchievePrereqSL p in prereqs)
			{
				if (p.category == prereqCategory) return p;
			}
			return null;
		}
	}
}
