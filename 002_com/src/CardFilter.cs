/*
 * Sorts a card list for display and passes the result to a UIListHelper, with one sort mode for
 * each numbered button. A button key is a 1-based index into filterPanel. Tapping the same key
 * twice in a row flips between ascending and descending order. The last key is remembered, so
 * UpdateList() can re-sort with the same mode. Cards come from getCards when a caller installs it,
 * and otherwise from the profile collection filtered by the sort categories. After sorting, the
 * arrow under the tapped cell of the "Grid" child is mirrored to show the direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class CardFilter : MonoBehaviour
{
    public UIListHelper list;
    /// <summary>
    /// Maps button key N to filterPanel[N - 1]; for example, key "2" selects the second entry.
    /// </summary>
    public List<TypeFilter> filterPanel = new List<TypeFilter>();
    public List<CardCategories> sort = new List<CardCategories>();

    public Func<Card[]> getCards;

    /// <summary>
    /// This direction flag persists across taps. It is only ever toggled, so switching to a
    /// different key keeps the current direction.
    /// </summary>
    private bool invert = false;
	private string lastTap;
	
    [Serializable]
	public enum TypeFilter {Rarity, Power, Chronology}

    public void ClickFilter(GameObject go)
    {
        ClickFilter(go.name);
    }

	public void ClickFilter(string key)
    {
        // A repeated tap on the same key reverses the order. lastTap is only updated at the end of
        // UpdateList, after the sort.
        if(lastTap == key)
        {
            invert = !invert;
        }
        UpdateList(key);
    }

    public void UpdateList(string key)
    {
		
		if(list != null)
        {
            // The key must be a decimal number from 1 to filterPanel.Count; otherwise int.Parse or
            // the list indexer throws.
            int num = int.Parse(key);
			TypeFilter type = filterPanel[num - 1];

			Card[] _array = null;
			if (getCards == null)
            {
				_array = ProfileManager.Instance.Profile.CurrentCollection.Values
					.Where(ci => sort.Contains(ci.Params.Category))
					.ToArray();
			}
            else
            {
                _array = getCards();
            }

            switch(type)
            {
                case TypeFilter.Rarity:
				{
                    // Ties in rarity fall back to ascending title in both directions.
                    if(invert)
                    {
                        var result = _array
                            .OrderByDescending(ci => ci.Params.CardSL.rarity)
		                    .ThenBy(ci => ci.Params.Title);
						
                        list.UpdateItems(result.ToArray());
                    }
					else
					{
                        var result = _array
                            .OrderBy(ci => ci.Params.CardSL.rarity)
		                    .ThenBy(ci => ci.Params.Title);
						
                        list.UpdateItems(result.ToArray());
					}
					
                    break;
				}
                case TypeFilter.Power:
                {
					if(invert)
					{
                        // In descending power order, ties are broken by descending rarity and then
                        // by ascending title.
                        var result = _array
                            .OrderByDescending(ci => ci.EffectiveCoef)
		                    .ThenByDescending(ci => ci.Params.Rarity)
		                    .ThenBy(ci => ci.Params.Title);
						
                        list.UpdateItems(result.ToArray());
					}
					else
					{
                        var result = _array
                            .OrderBy(ci => ci.EffectiveCoef)
		                    .ThenBy(ci => ci.Params.Rarity)
		                    .ThenBy(ci => ci.Params.Title);
						
                        list.UpdateItems(result.ToArray());
					}
		            break;
				}
				case TypeFilter.Chronology:
                {
					if(invert)
					{
                        var result = _array
                            .OrderByDescending(ci => ci.Date)
		                    .ThenBy(ci => ci.Params.Title);
						
                        list.UpdateItems(result.ToArray());
					}
					else
					{
                        var result = _array
                            .OrderBy(ci => ci.Date)
		                    .ThenBy(ci => ci.Params.Title);
						
                        list.UpdateItems(result.ToArray());
					}
		            break;
				}
            }

			
			lastTap = key;
			
			ChangeArrow(key, invert);
        }
    }

    public void UpdateList()
    {
        // Falls back to key "1", the first filterPanel entry, when no key has been tapped yet.
        UpdateList(string.IsNullOrEmpty(lastTap) ? "1" : lastTap);
    }
	
    private void Awake()
    {
    }
	
	/// <summary>
	/// Mirrors the arrow through its x scale: positive when inverted, negative otherwise. The path
	/// Grid/&lt;name&gt;/ButtonArrow has to exist under this object.
	/// </summary>
	public void ChangeArrow(string name, bool invertParam)
	{
		Transform panel = transform.FindChild("Grid");
		Transform cell = panel.FindChild(name);
		Transform arrow = cell.FindChild("ButtonArrow");
		
		Vector3 xyz = arrow.localScale;
		
		if (invertParam == true)
		{
			arrow.localScale = new Vector3(11, xyz.y, xyz.z);
		}
		else
		{
			arrow.localScale = new Vector3(-11, xyz.y, xyz.z);
		}
	}
}
