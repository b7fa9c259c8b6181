/*
 * Extends NGUI's Localization with alternative language tables, each a LocalizationSL keyed by
 * language name; these take precedence over text assets when a language is chosen.
 * SetAltLocalization stores or replaces a table and switches to it at once. The currentLanguage
 * setter tries the stored tables, then the languages assets by name, then Resources, and clears
 * the dictionary if nothing matches. AltLoad rebuilds the dictionary from a table and broadcasts
 * OnLocalize through UIRoot.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.resource;

public class LocalizationExt : Localization { 
	protected Dictionary<string, LocalizationSL> altDictionary = new Dictionary<string, LocalizationSL>();
	
	public override void Awake() {
		base.Awake();
	}

	public void SetAltLocalization(string language, LocalizationSL localizationSL)
	{
		if (altDictionary.ContainsKey(language))
		{
			altDictionary[language] = localizationSL;
		}
		else
		{
			altDictionary.Add(language, localizationSL);
		}
		AltLoad(language);
	}

	/// <summary>
	/// Language codes should match up with the filenames of the .csv files.
	/// </summary>
	public override string currentLanguage
	{
		get 
		{
			// With nothing loaded, the getter falls back to startingLanguage, then to whichever
			// stored table the dictionary enumerates first, then to the first language asset's
			// name; each assignment goes through the setter below.
			if (string.IsNullOrEmpty(mLanguage))
			{
				currentLanguage = startingLanguage;
				if ( string.IsNullOrEmpty(mLanguage)) {
					currentLanguage = startingLanguage;
						if ( string.IsNullOrEmpty(mLanguage) ) 
						{
							if (altDictionary.Count > 0)
							{
								currentLanguage = altDictionary.Keys.First();
							}
							else if (this.languages != null && this.languages.Length > 0) 
							{
								currentLanguage = this.languages[0].name;
							}
						}
				}
			}
			return mLanguage;
		}
		set
		{
			if ( mLanguage != value )
			{
				// Stored before any load attempt, so even a name that fails to load becomes the
				// getter's next fallback.
				startingLanguage = value;
				
				if (!string.IsNullOrEmpty(value)) 
				{
					if(altDictionary.Count > 0 && altDictionary.ContainsKey(value))
					{
						AltLoad(value);
						return;
					}
					else if(this.languages != null)
					{
						for (int i = 0, imax = this.languages.Length; i < imax; ++i)
						{
							TextAsset asset = this.languages[i];
							
							if (asset != null	&& asset.name == value)
							{                        
								Load(asset);
								return;
							}
						}
					}
					
					// Try to find it in the Resources
					TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
					
					if (txt != null)
					{
						Load(txt);
						return;
					}
				}

				// No language -- clear out the dictionary
				mDictionary.Clear();
				// Removes the saved preference that AltLoad writes, matching the now-empty
				// dictionary.
				PlayerPrefs.DeleteKey("Language");
			}
		} 
	}
	
	private void AltLoad(string language)
	{
		mLanguage = language;
		// The indexer throws for an unknown language; both callers pass only names already stored.
		LocalizationSL localizationSL = altDictionary[language];
		PlayerPrefs.SetString("Language", mLanguage);
		// ToDictionary throws on a repeated key, so each table's keys must be unique.
		mDictionary = localizationSL.data.ToDictionary(item => item.key, item => item.translation);
		UIRoot.Broadcast("OnLocalize", this);
	}
}
