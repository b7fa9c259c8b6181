/*
 * Keeps the top bar in step with the profile. It listens for property changes on the profile and
 * its current collection: a null event refreshes every value, otherwise only the named properties
 * update. Each property setter stores its value and rewrites its label. The plus button routes to
 * the shop's Money tab, whether or not the shop is already open, and Start fills the player
 * avatar.
 */
using UnityEngine;
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.objectmodel;
using com.fenbenix.td.model;
using com.fenbenix.td.core;


/// <summary>
/// Controller for top panel
/// </summary>
public class TopPanelController : BaseMediator
{
	
    public UIPanel RightAnchor;
	public UILabel xpLabel;
    public UILabel nameLabel;
    public UILabel silverLabel;
    public UILabel goldLabel;
    public UILabel pwGoldLabel;
    public UILabel limitLabel;
    public UILabel expHintLabel;
    public UISprite expHintBackground;
    public UIPanelController panelController;
    public UIPanelManager secondaryMenu;
    public FriendsDeckCard playerAvatar;
    public UISlider expaProgressBar;
    /// <summary>
    /// Experience text rebuilt on profile changes, displayed only by ShowEXPHint.
    /// </summary>
    private string _expHintText;
	int _playerLevel;
	int _playerGold;
    int _playerSilver;
	int _playerPWGold;
	int _cardsLimit;
    int _cardsCount;
    public bool isArrange = true;

	public TopPanelController()
	{
		// The PlayerName getter returns empty rather than null before the first update.
		_playerName = string.Empty;
	}

	/// <summary>
	/// Unity method. Invoked when the script is loaded.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

        // The experience hint stays hidden until ShowEXPHint runs.
        expHintLabel.enabled = false;
        expHintBackground.enabled = false;

        ProfileManager.Instance.Profile.PropertiesChanged += Profile_PropertiesChanged;
        ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged += Profile_PropertiesChanged;
        // A null event argument means full refresh, so this call fills every label at load.
        Profile_PropertiesChanged(this, null);
    }

    private void Profile_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
    {
        // Changes arriving while inactive are dropped; the affected labels catch up only on a
        // later change that names them.
        if (!gameObject.active) return;

        Profile profile = ProfileManager.Instance.Profile;
        if (e == null)
        {
            PlayerLevel = profile.Level;
            PlayerName = profile.Name;
            PlayerGold = profile.Gold;
            PlayerPWGold = profile.Real;
            PlayerSilver = profile.Silver;
            CardsLimit = profile.CardLimit;
            CardsCount = profile.CurrentCollection.Count;

            float percentage;
            // ExpForNextLevel returns the goal and outputs the slider fraction; for example, Exp
            // 50 with goal 200 gives the hint "50/200".
            _expHintText = string.Format("{0}/{1}", profile.Exp, profile.ExpForNextLevel(out percentage));
            expaProgressBar.sliderValue = percentage;
        }
        else
        {
            // Each property name updates only its own field; "Count" rereads the current
            // collection's size.
            if (e.Contains("CardLimit")) CardsLimit = profile.CardLimit;
            if (e.Contains("Level")) PlayerLevel = profile.Level;
            if (e.Contains("Exp"))
            {
                float percentage;
                _expHintText = string.Format("{0}/{1}", profile.Exp, profile.ExpForNextLevel(out percentage));
                expaProgressBar.sliderValue = percentage;
            }
            if (e.Contains("Silver")) PlayerSilver = profile.Silver;
            if (e.Contains("Gold")) PlayerGold = profile.Gold;
            if (e.Contains("Real")) PlayerPWGold = profile.Real;
            if (e.Contains("Name")) PlayerName = profile.Name;
            if (e.Contains("Count")) CardsCount = profile.CurrentCollection.Count;
        }
    }

    private void HandlePlusClick(object sender, EventArgs e)
    {
        // If the shop is not current, it is requested. If a switch is pending, the Money tab opens
        // when the shop starts activating; otherwise the tab is set on the current panel at once.
        if (panelController.Manager.CurrentPanel == null || panelController.Manager.CurrentPanel.name != "ShopPanel")
        {
            panelController.Manager.StartSetCurrentPanel("ShopPanel");
            if (panelController.Manager.NextPanel != null)
            {
                panelController.Manager.NextPanel.EventStartActivating += HandleEventStartActivatingShop;
            }
            else
            {
                panelController.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
            }
        }
        else
        {
            if (panelController.Manager.CurrentPanel.name != "ShopPanel")
            {
                panelController.Manager.StartSetCurrentPanel("ShopPanel");
            }    
            // The shop is already open, so only its tab switches to Money.
            panelController.Manager.CurrentPanel.GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
        }
        
    }

    private void HandleRealPlusClick(object sender, EventArgs e)
    {
        Application.OpenURL("http://account.billing.example/payment/");
    }

	public override void Start()
	{
		base.Start();

        if (null != playerAvatar)
        {
            playerAvatar.InitCard(new PlayerScorePosition(ProfileManager.Instance.Profile));
            playerAvatar.ShowPrize(false);
            playerAvatar.ShowName(false);
        }

	}
	#region Properties

	
	public void AddGoldClickHandler()
	{
        MessageBoxManager.Instance.Show("Add Gold(Mock)", "Spend one penny less than you earn", null, "SHARE", null, null, false);
	}

	public int PlayerLevel
	{
		get
		{
			return _playerLevel;
		}
		set
		{
			_playerLevel = value;
			if (xpLabel != null)
			{
				// Reads as the localized level word, ": ", then the number.
				xpLabel.text = string.Format(Localization.instance.Get("#LEVEL") + ": {0}", _playerLevel);
			}
		}
	}
	string _playerName;

	public string PlayerName
	{
		get
		{
			return _playerName;
		}
		set
		{
			_playerName = value;
			if (nameLabel != null)
			{
				nameLabel.text = _playerName;
				// An empty name shows the localized login prompt instead.
				if (_playerName == string.Empty)
					nameLabel.text = Localization.instance.Get("#PLEASE_LOGIN");
			}
		}
	}

	public int PlayerGold
	{
		get
		{
			return _playerGold;
		}
		set
		{
			_playerGold = value;
			if (goldLabel != null)
			{
				goldLabel.text = _playerGold.ToString();					
			}
		}
	}

    public int PlayerSilver
    {
        get
        {
            return _playerSilver;
        }
        set
        {
            _playerSilver = value;
            if (silverLabel != null)
            {
                silverLabel.text = _playerSilver.ToString();
            }
        }
    }

	public int PlayerPWGold
	{
		get
		{
			return _playerPWGold;
		}
		set
		{
			_playerPWGold = value;
			if (pwGoldLabel != null)
			{
				pwGoldLabel.text = _playerPWGold.ToString();
			}
		}
	}

	public int CardsLimit
	{
		get
		{
			return _cardsLimit;
		}
		set
		{
			_cardsLimit = value;
			if (limitLabel != null)
			{
                // Shown as count/limit, for example 40/50. Both setters write this label, so it
                // always reflects the latest pair.
                limitLabel.text = _cardsCount.ToString() + "/" + _cardsLimit.ToString();
			}
		}
	}
    public int CardsCount
    {
        get
        {
            return _cardsCount;
        }
        set
        {
            _cardsCount = value;
            if (limitLabel != null)
            {
                limitLabel.text = _cardsCount.ToString() + "/" + _cardsLimit.ToString();
            }
        }
    }
	#endregion
    public void PressFButton()
    {
    }

    void OnDestroy()
    {
        // Unsubscribes from both sources so their events stop reaching this destroyed object.
        if(ProfileManager.Instance!=null){
            ProfileManager.Instance.Profile.PropertiesChanged -= Profile_PropertiesChanged;
            ProfileManager.Instance.Profile.CurrentCollection.PropertiesChanged -= Profile_PropertiesChanged;
        }
    }

    private void HandleEventStartActivatingShop(object sender, EventArgs e)
    {
        // Sets the Money tab only once the shop is current, then unsubscribes. Until then the
        // handler stays attached and tries again on the next activation.
        if(panelController.Manager.CurrentPanel.name == "ShopPanel")
        {
            (sender as UIPanelController).GetComponent<ShopPanelController>().shopTabControl.panelManager.StartSetCurrentPanel("Money");
            (sender as UIPanelController).EventStartActivating -= HandleEventStartActivatingShop;
        }
    }

    private void ShowEXPHint()
    {
        // Shows the text from the most recent experience update.
        expHintLabel.enabled = true;
        expHintLabel.text = _expHintText;
        expHintBackground.enabled = true;
    }

    private void HideEXPHint()
    {
        expHintLabel.enabled = false;
        expHintBackground.enabled = false;
    }
    
}
