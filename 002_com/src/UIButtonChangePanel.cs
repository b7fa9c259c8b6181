using UnityEngine;

/// <summary>
/// Button that opens another panel of its manager (the UIPanelManager it lives under, unless one
/// is given) when clicked; the click is ignored while the component is disabled.
/// </summary>
public class UIButtonChangePanel : MonoBehaviour
{
    /// <summary>
    /// The manager whose panel opens; none takes the manager the button lives under.
    /// </summary>
    public UIPanelManager manager;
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
        UIPanelManager manager = this.manager != null ? this.manager : NGUITools.FindInParents<UIPanelManager>(gameObject);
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
