using UnityEngine;

/// <summary>
/// Button that opens another panel of the UIPanelManager it lives under when clicked; the click
/// is ignored while the component is disabled.
/// </summary>
public class UIButtonChangePanel : MonoBehaviour
{
    public string panelName;
    /// <summary>
    /// Panel that Back returns to; empty keeps the manager's own back panel.
    /// </summary>
    public string backPanelName;

    private void OnClick()
    {
        if (!enabled || string.IsNullOrEmpty(panelName)) {
            return;
        }
        UIPanelManager manager = NGUITools.FindInParents<UIPanelManager>(gameObject);
        if (manager == null) {
            return;
        }
        if (string.IsNullOrEmpty(backPanelName)) {
            manager.StartSetCurrentPanel(panelName);
        }
        else {
            manager.StartSetCurrentPanel(panelName, backPanelName);
        }
    }
}
