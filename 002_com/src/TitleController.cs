using UnityEngine;
using System;

/// <summary>
/// Keeps the menu title text in step with the active tab and spaces its decorations around the
/// printed width.
/// </summary>
[ExecuteInEditMode]
public class TitleController : MonoBehaviour
{
    UILabel    titleLabel;
    UISlicedSprite glow;
    UISprite   leftDecor;
    UISprite   rightDecor;

    public UIPanelManager panelManager;

    public bool isArrange = true;

    void Awake()
    {
        // isArrange stays false until Arrange has run.
        isArrange = false;
    }

    void Start()
    {
        Transform t = transform.FindChild("Label");
        if (t != null)
        {
            titleLabel = t.GetComponent<UILabel>();
        }

        t = transform.FindChild("Glow");
        if (t != null)
        {
            glow = t.GetComponent<UISlicedSprite>();
        }

        t = transform.FindChild("LeftDecor");
        if (t != null)
        {
            leftDecor = t.GetComponent<UISprite>();
        }

        t = transform.FindChild("RightDecor");
        if (t != null)
        {
            rightDecor = t.GetComponent<UISprite>();
        }

        // Arrange later needs the Label, Glow, LeftDecor and RightDecor children, even though each
        // lookup here may fail.
        panelManager.CurrentPanelChanged += new EventHandler(SwitchTab);
    } // End Of 'Start' function

    public void SetTitleString(string str)
    {
        titleLabel.text = str;
        Arrange();
    } // End Of 'SetTitleString' function

    void SwitchTab(object sender, EventArgs ar)
    {
        // The localisation key is "#" plus the panel name in upper case, e.g. panel "Shop" reads
        // "#SHOP". A menu left with no panel keeps its title.
        if (panelManager.CurrentPanel != null)
            SetTitleString(Localization.instance.Get("#"+panelManager.CurrentPanel.name.ToUpper()));
    } // End Of 'SwitchTab' function

    void Arrange()
    {
        float width = TextUtils.GetPrintedWidth(titleLabel);
        // The decorations sit 180 units beyond each half of the text, and the glow is 80 units
        // wider. For a width of 200, decorations land at ±280 and the glow is 280 wide.
        leftDecor.transform.localPosition = new Vector3(-Mathf.Round(width / 2) - 180, 0, 0);
        rightDecor.transform.localPosition = new Vector3(Mathf.Round(width / 2) + 180, 0, 0);
        glow.transform.localScale = new Vector3(Mathf.Round(width) + 80, 17, 0);

        isArrange = true;
    } // End Of 'Arrange' function

} // End Of 'TitleController' class
