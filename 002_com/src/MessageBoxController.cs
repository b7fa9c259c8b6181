/*
 * Shows a message box whose four buttons, the tint included, all feed one click handler that turns
 * a button's name into a result string. The first Update runs Arrange once to fit the background,
 * caption and button panel to the message text. Close destroys the box and raises ReturnResult
 * with that result and ContentObject.
 */
using System;
using UnityEngine;

public class MessageBoxController : MonoBehaviour
{
    public UILabel captionLabel;
    public UILabel messageLabel;
    public UISlicedSprite captionBg;
    public UISlicedSprite panelBg;
    public UIPanel buttonPanel;

    public UIButtonController tint;
    public UIButtonController buttonLeft;
    public UIButtonController buttonRight;
    public UIButtonController buttonCenter;

    public event EventHandler<ResultEventArgs> ReturnResult;
    public EventHandler<ResultEventArgs> ReturnResultDelegate;

    public object ContentObject { get; set; }
    public bool IsModal { get; set; }

    public bool isArrange = true;

    public int PanelWidth = 350;

    public void Awake()
    {
        buttonLeft.Click += HandleButtonClick;
        buttonRight.Click += HandleButtonClick;
        buttonCenter.Click += HandleButtonClick;
        tint.Click += HandleButtonClick;

        // Makes the first Update run one layout pass; Arrange sets the flag back to true.
        isArrange = false;
    }

    private void HandleButtonClick(object sender, EventArgs e)
    {
        UIButtonController button = sender as UIButtonController;

        // A tint click is ignored when IsModal. Otherwise it closes only if fewer than two buttons
        // are visible, returning the last visible button's name, or the tint's own name when none
        // is visible.
        if (button == tint)
        {
            if (IsModal)
                return;

            int count = 0;
            string name = button.name;

            if (buttonLeft.IsVisible)
            {
                name = buttonLeft.name;
                count++;
            }
            if (buttonRight.IsVisible)
            {
                name = buttonRight.name;
                count++;
            }
            if (buttonCenter.IsVisible)
            {
                name = buttonCenter.name;
                count++;
            }

            if (count < 2)
            {
                Close(name);
            }
        }
        else
        {
            Close(button.name);
        }
    }

    void Start()
    {

    }

    // Update is called once per frame
    public void Update()
    {
        if (!isArrange)
        {
            Arrange();
        }
    }

    private void Arrange()
    {
        // The message height is measured at the panel width less 80 and raised to at least 120.
        // With the default width of 350 and a measured height of 80, it becomes 120 and the panel
        // scale is 350 by 175.
        float messageHeight = TextUtils.GetMultilineTextFieldHeight(messageLabel, PanelWidth - 80);
        if (messageHeight < 120f)
            messageHeight = 120f;

        panelBg.transform.localScale = new Vector3(PanelWidth, messageHeight + 55, 1);

        buttonPanel.transform.localPosition = new Vector3(0, -messageHeight / 2, 0);

        captionBg.transform.localPosition = new Vector3(0, Mathf.Round(messageHeight / 2) + 58, 0);
        float captionWidth = TextUtils.GetPrintedWidth(captionLabel) + 140;

        // The caption background is the printed caption width plus 140, capped at 20 under the
        // panel width, so a 250 caption gives 390, which is capped to 330.
        if (captionWidth + 20 > PanelWidth)
        {
            captionWidth = PanelWidth - 20;
        }

        captionBg.transform.localScale = new Vector3(captionWidth, 50, 1);
        captionLabel.transform.localPosition = new Vector3(0, Mathf.Round(messageHeight / 2) + 65, 0);

        isArrange = true;
    }

    public void Close(string result)
    {
        // Unity defers Destroy to the end of the frame, so the event still fires while this
        // component is intact.
        Destroy(gameObject);
        if (ReturnResult != null)
            ReturnResult(this, new ResultEventArgs(result, ContentObject));
    }
}
