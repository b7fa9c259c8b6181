/*
 * One talent icon, used both as a cell in the talent grid and, with isInDeck set, as the deck's
 * large copy. The Talent, IsDisabled and isBought setters each call UpdateView, which picks the
 * sprite, colours and blocked overlay from those flags and the talent's Status. Selection lives in
 * the UICheckbox on the parent object; OnActivate passes the talent to the grid, and the
 * IsActivated setter passes it to the deck. Each icon listens to the deck's FreePointsChanged so
 * it can turn bought after a purchase.
 */
using UnityEngine;
using System;

public class TalentItemController : MonoBehaviour
{
    private TalentDeckController talentDeck;

    /// <summary>
    /// Deck copies skip the price and bought styling and never show the blocked overlay.
    /// </summary>
    [HideInInspector]
    public bool isInDeck;

    public ParticleSystem fxOnBuy; // Будет активирован после нажатия кнопки BUY?
    public ParticleSystem fxTalentOpened; // Появляется, когда становится доступным талант.
	
	public UISprite       blocked;

    public UISlicedSprite bg;
    public UISprite       icon;
    public UILabel        label;
	public UISprite       curr;
	public UISlicedSprite boughtBg; // Plate around an icon on opacity
    UISlicedSprite boughtLabelBg;

    public UISlicedSprite labelBg;

    public String objectName;

    string _disabledIcon; // Dimmed icon
    public String enabledIcon; // Icon

    bool _isDisabled;
    bool _isBought;

    com.fenbenix.td.model.Talent _talent;
	
	GameObject _talentsMenu;
	
	/// <summary>
	/// False hides the icon sprite; the deck sets it false when no talent is selected.
	/// </summary>
	public bool isShowIcon = true; // Check the status of talent deck

    // Dimmed icon
    public String disabledIcon
    {
        get { return _disabledIcon; }
        // Changing the dimmed icon updates the sprite at once, whatever the current state.
        set
        {
            _disabledIcon = value;
            icon.spriteName = _disabledIcon;
            icon.MakePixelPerfect();
        }
    }

    // Talent is disabled?
    public bool IsDisabled
    {
        get { return _isDisabled; }
        set
        {
            _isDisabled = value;
            UpdateView();
        }
    }

    // Talent is purchased
    public bool isBought
    {
        get { return _isBought; }
        set
        {
            // The buy effect plays only on a false-to-true change while this icon's checkbox is
            // checked; for example, the selected grid icon flashes after a purchase.
            if (!_isBought && value && IsActivated)
            {
                ShowBuyTalentFX();
            }
            _isBought = value;
            UpdateView();
        }
    }
    // Talent data
    public com.fenbenix.td.model.Talent Talent
    {
        get { return _talent; }
        set
        {
            _talent = value;
            UpdateView();
        }
    }

    // Talent is activated
    public bool IsActivated
    {
        // Reads the parent's checkbox. The setter first points the deck at this talent and then
        // sets the box.
        get { return transform.parent.GetComponent<UICheckbox>().isChecked; }
        set 
        {
            talentDeck.ActiveTalent = _talent;
            transform.parent.GetComponent<UICheckbox>().isChecked = value;
        }
    }

    /// <summary>
    /// Grid icons: a bought talent dims its price label and currency sprite. A disabled, unbought
    /// icon gets its dimmed sprite at half-grey and the blocked overlay. Otherwise the icon is
    /// shown in full colour, but Status 1 still shows the overlay until ShowUnblockFx raises it to
    /// 2.
    /// </summary>
    public void UpdateView()
    {
		if (!isInDeck)
		{
        if (null != boughtBg)
            boughtBg.enabled = _isBought;

        if (null != boughtLabelBg)
            boughtLabelBg.enabled = _isBought;

        if (_isBought)
        {
            label.color = new Color(1, 1, 1, 120 / 255f);
            label.effectColor = new Color(0, 0, 0);
            curr.color = new Color(1, 1, 1, 160 / 255f);
        }
        else
        {
            label.color = new Color(1, 1, 1);
            label.effectColor = new Color(0, 85 / 255f, 159 / 255f);
            curr.color = new Color(1, 1, 1, 1);
        }
		}
        
		icon.enabled = isShowIcon;
        if (_isDisabled && !isInDeck && !isBought)
        {
            icon.spriteName = _disabledIcon;
            icon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            blocked.enabled = true;
        }
        else
        {
            icon.spriteName = enabledIcon;
            icon.color = new Color(1, 1, 1, 1);
            if (blocked != null)
			blocked.enabled = false;
			
			if (_talent != null)
			{
				if ((_talent.Status == 1)&&(!isInDeck)&&(!isBought)&&(blocked != null))
				{
					blocked.enabled = true;
				}
			}
		}
        icon.MakePixelPerfect();
    }

    void Awake()
    {
        // Found by scene name, so "TalentsDeck" and "TalentsMenu" must exist when any icon wakes.
        talentDeck = GameObject.Find("TalentsDeck").GetComponent<TalentDeckController>();
		_talentsMenu = GameObject.Find("TalentsMenu");
        Transform boughtLabelBgTransform = transform.FindChild("BoughtLabelBg");
        if (null != boughtLabelBgTransform)
        {
            boughtLabelBg = boughtLabelBgTransform.GetComponent<UISlicedSprite>();
        }
        // Every icon starts unselected.
        transform.parent.GetComponent<UICheckbox>().isChecked = false;

        // Stops any effect already playing, so it only shows when triggered.
        if (fxOnBuy != null && fxOnBuy.isPlaying)
        {
            fxOnBuy.Stop();
        }

        if (fxTalentOpened != null && fxTalentOpened.isPlaying)
        {
            fxTalentOpened.Stop();
        }
    }

	void Start()
	{

		// Start runs after the creator has assigned Talent, so the talent's icon, price and
		// currency are read here.
		if (_talent != null)
		{
			enabledIcon = _talent.TalentSL.icon;
            _disabledIcon = _talent.TalentSL.icon;

            if (label != null)
            {
                label.text = _talent.TalentSL.price.ToString();
            }

            if (_talent.TalentSL.currency == com.fenbenix.td.core.Currency.Gold)
            {
                curr.spriteName = "gold_ico_small";
            }
            if (_talent.TalentSL.currency == com.fenbenix.td.core.Currency.Silver)
            {
                curr.spriteName = "silver_ico_small";
            }
            if (_talent.Level == 1)
                isBought = true;
            else
                isBought = false;
        }

        // Groups all icons under the talents menu as one radio set.
        transform.parent.GetComponent<UICheckbox>().radioButtonRoot = _talentsMenu.transform;
        
        talentDeck.FreePointsChanged += buttonClicked;
        UpdateView();
	} // End Of 'Start' function

    /// <summary>
    /// Handles FreePointsChanged and ignores its sender; any icon whose own talent now has level 1
    /// marks itself bought.
    /// </summary>
    void buttonClicked(object sender, EventArgs e)
    {
        if (_talent.Level == 1)
        {
            isBought = true;
        }
    }

    /// <summary>
    /// Works once per talent: Status 1 becomes 2, and the unlock effect and the blocked overlay's
    /// scale and alpha tweens start.
    /// </summary>
    public void ShowUnblockFx()
    {
        if (_talent != null && isInDeck == false && isBought == false && _talent.Status == 1)
        {
            _talent.Status = 2;

            if (fxTalentOpened != null && fxTalentOpened.isPlaying == false)
                fxTalentOpened.Play();

            blocked.gameObject.GetComponent<TweenScale>().enabled = true;
            blocked.gameObject.GetComponent<TweenColorAlfa>().enabled = true;
        }
    }

    public void ShowBuyTalentFX()
    {
        if (fxOnBuy != null && fxOnBuy.isPlaying == false)
            fxOnBuy.Play();
    }

    /// <summary>
    /// When the checkbox turns on, the talent goes to the grid two levels up, which raises
    /// TalentActivated.
    /// </summary>
    void OnActivate(bool isActive)
    {
        if (_talent != null && isActive)
        {
            transform.parent.transform.parent.GetComponent<TalentsGridController>().ActiveTalent = _talent;
        }
    } // End Of 'OnActivate' function

} // End Of 'TalentItemController' class
