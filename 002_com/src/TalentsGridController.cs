/*
 * Builds the grid of talent icons from the player's profile and tracks which talent is selected.
 * UpdateView creates one icon per profile talent, parents it under the UIGrid and lays the grid
 * out. The ActiveTalent setter raises TalentActivated. SetActiveTalent selects icons by talent
 * key, and UpdateIcons redraws the existing icons after their data has been reloaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TalentsGridController : MonoBehaviour
{
    #region Public declaration
    public GameObject talentIconPrefab;
    /// <summary>
    /// Created in Awake; UpdateView adds one entry per talent without clearing the list first.
    /// </summary>
    public List<TalentItemController> _talentIconsList;
    private com.fenbenix.td.model.Talent _activeTalent;

    public UIGrid grid;
    public int rowCount = 3;

    // Event fired if icon talents activated
    public event EventHandler TalentActivated;

    // Activated talent
    public com.fenbenix.td.model.Talent ActiveTalent
    {
        get { return _activeTalent; }
        set 
        {
            _activeTalent = value;
            if (TalentActivated != null)
            {
                TalentActivated(_activeTalent, EventArgs.Empty);
            }
        }
    }
    #endregion

    /// <summary>
    /// Every icon whose talent Key matches is activated, which updates the deck and checks its box;
    /// an unknown key does nothing.
    /// </summary>
    public void SetActiveTalent(string talentKey)
    {
        if (_talentIconsList.Count > 0)
        {
            foreach (TalentItemController icon in _talentIconsList)
            {
                if (icon.Talent.Key == talentKey)
                {
                    icon.IsActivated = true;
                }
            }
        }
    } // End Of 'SetActiveTalent' function

    void Awake()
    {
        _talentIconsList = new List<TalentItemController>();
    } // End Of 'Awake' function

    public void UpdateView()
    {
		TalentItemController iconController;
       foreach ( com.fenbenix.td.model.Talent talent in ProfileManager.Instance.Profile.Talents.Values)
		{
			GameObject icon              = Instantiate(talentIconPrefab) as GameObject;
            // uniqueName must parse as an integer, or int.Parse throws FormatException; it is
            // zero-padded to three digits, so "7" becomes "007".
            string iconName              = string.Format("{0:000}", int.Parse(talent.TalentSL.uniqueName));
            icon.name                    = iconName;
            iconController               = icon.GetComponentInChildren<TalentItemController>();
            // The icon controller's parent is the prefab root, and that root is placed under the
            // grid.
            iconController.transform.parent.transform.parent = grid.transform;
            iconController.transform.parent.localScale = new Vector3(1, 1, 1);
			iconController.transform.parent.transform.localPosition = new Vector3(0,0,-11);
			iconController.objectName = icon.name;
			
            _talentIconsList.Add(iconController);
				

			iconController.Talent = talent;
			// Status 0 marks the talent as locked.
			iconController.IsDisabled = (talent.Status == 0) ? true : false;	
            iconController.icon.MakePixelPerfect();
		}
		// Lays out the icons just added.
		grid.Reposition();
		
        if (_talentIconsList.Count > 0 &&  _activeTalent == null)
        {
            TalentItemController firstTalentIcon = _talentIconsList[0];

            int sum1, sum2;
            for (int i = 1; i < _talentIconsList.Count; i++)
            {
                sum1 = firstTalentIcon.Talent.TalentSL.levelInColumn + firstTalentIcon.Talent.TalentSL.positionInLine;
                sum2 = _talentIconsList[i].Talent.TalentSL.levelInColumn + _talentIconsList[i].Talent.TalentSL.positionInLine;
                if (sum1 > sum2)
                {
                    firstTalentIcon = _talentIconsList[i];
                }
            }
        }
    } // End Of 'UpdateView' function
	
    public void RefreshIcons(com.fenbenix.td.model.Talent talent)
    {
    } // End Of 'RefreshIcons' function

    void Icon_ActiveChanged(object sender, EventArgs e)
    {
        TalentItemController icon = sender as TalentItemController;
        if (icon.IsActivated)
        {
            ActiveTalent = icon.Talent;
        }
    } // End Of 'Icon_ActiveChanged' function

	/// <summary>
	/// Redraws the icons without rebuilding them; the deck calls this after reloading their
	/// talents.
	/// </summary>
	public void UpdateIcons()
	{
		foreach (TalentItemController icon in _talentIconsList)
		{
			icon.UpdateView();
		}
	}
	
} // End Of 'TalentsGridController' class
