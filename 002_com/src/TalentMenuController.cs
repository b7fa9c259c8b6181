/*
 * Connects the talent menu to the scene's talent deck and to its enclosing panel. Awake finds the
 * deck by object name and subscribes to deck and panel events, and Start refreshes the grid and
 * builds one labelled strip per talent level. When the grid reports an activated talent, that
 * talent becomes the deck's active talent, and a change in the deck's free points refreshes the
 * grid icons. Panel activation shows the talent unlock hint, plays each icon's unblock effect and
 * notifies the profile and tutorial managers.
 */
using System;
using UnityEngine;

public class TalentMenuController : MonoBehaviour
{
   
	
	private TalentDeckController talentDeck;

    public GameObject talentGridStripPrefab;

    public Transform talentGridStripPapa;                      // отец полоски талантов

	public TalentsGridController grid;

	public int rowCount;

	public TalentItemController selectedTalentIcon;

	public UIPanelController pan;
	

	public void Awake()
    {


            // Needs an object named TalentsDeck in the scene; if Find returns null, this line
            // throws.
            talentDeck = GameObject.Find("TalentsDeck").GetComponent<TalentDeckController>();

			talentDeck.FreePointsChanged += buttonClicked;
			pan = NGUITools.FindInParents<UIPanelController>(gameObject);
			// pan stays null when no parent has a UIPanelController, so none of the panel events
			// are subscribed.
			if (pan != null)
			{
				pan.EventStartActivating += talentDeck.OnActivated;
				pan.EventActivated += EventActivated;
				pan.EventDeactivated += HandlePanEventDeactivated;
				
			}
   
    }


	void HandlePanEventDeactivated (object sender, EventArgs e)
	{
	}

	void EventActivated(object sender, EventArgs ar)
	{
		if(HintManager.Instance != null)
		{
			HintManager.Instance.ShowUnlockScreen(UnlockScreen.Talent);
		}
		foreach (TalentItemController icon in grid._talentIconsList)
		{
			icon.ShowUnblockFx();
		}

		ProfileManager.Instance.PanelEnter(pan.gameObject.name);
		TutorialManager.Instance.OnTrigger(TutorialTrigger.ChangePanel, "TalentsPanel");
	}


    private void OnDestroy()
    {
		// Removes only the start-activating subscription added in Awake.
		if (pan != null)
		{
			pan.EventStartActivating -= talentDeck.OnActivated;
		}
    }

      
	
 	public void Start () 
	{
		GridPlacing();
		GridDecorPlacing();
	}


	private void GridPlacing()
	{
		grid.UpdateView();
				

			grid.TalentActivated += TalentGrid_talentActivated;
	}

	 private void GridDecorPlacing()
	 {
	            int i;
	    		// Builds one strip per entry in levels, and the parent's UIGrid is repositioned
	    		// once after the loop to lay them out.
	    		for (i = 0; i < ResourceManager.Instance.Talents.levels.Length; ++i)
		        {
			//initiate new strip
			GameObject strip = Instantiate(talentGridStripPrefab) as GameObject;
			strip.transform.parent = talentGridStripPapa;
			strip.transform.localScale = new Vector3(1,1,1);
			strip.transform.localPosition = new Vector3(0, 0, -10);

			// put label into sprite
			        strip.GetComponentInChildren<UILabel>().text =
			            ResourceManager.Instance.Talents.levels[i].ToString();
			   }
			   (talentGridStripPapa.GetComponent<UIGrid>() ).Reposition();
   }

    private void TalentGrid_talentActivated(object sender, EventArgs e)
    {
        if (null != talentDeck)
        {
            // The "as" cast stores null when sender is not a Talent.
            talentDeck.ActiveTalent = sender as com.fenbenix.td.model.Talent;
        }
    }

    private void buttonClicked(object sender, EventArgs e)
    {
        grid.UpdateIcons();
    }
}
