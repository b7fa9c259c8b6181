/*
 * Sizes and positions a trade dialog's background, buttons and caption around a given content
 * height.
 */
using UnityEngine;

public class TradeDialogController : MessageBoxController
{
    public IconTextFieldController target;
    public IconTextFieldController price;

    public void HandleArrange(float height)
    {
        // The background is 55 taller than the content, so a height of 200 gives 255.
        panelBg.transform.localScale = new Vector3(PanelWidth, height + 55f, 1);
        buttonPanel.transform.localPosition = new Vector3(0, -height / 2, 0);
        captionBg.transform.localPosition = new Vector3(0, Mathf.Round(height / 2f) + 58, 0);
        float captionWidth = TextUtils.GetPrintedWidth(captionLabel) + 140;
        // The caption is the text width plus 140, capped at PanelWidth minus 20; a printed width
        // of 500 on a panel of 600 gives 640, which is capped to 580.
        if (captionWidth + 20 > PanelWidth)
        {
            captionWidth = PanelWidth - 20;
        }
        captionBg.transform.localScale = new Vector3(captionWidth, 50, 1);
        captionLabel.transform.localPosition = new Vector3(0, Mathf.Round(height / 2) + 65, 0);
        isArrange = true;
    }
}
