using UnityEngine;

/// <summary>
/// NGUI popup list that code can open and close (the settings dialog drives the resolution list
/// from its own checkbox instead of a click on the list).
/// </summary>
public class UIPopupListExt : UIPopupList
{
    /// <summary>
    /// Shows the list; an empty or disabled list stays closed.
    /// </summary>
    public void Open()
    {
        if (enabled && items.Count > 0) {
            mOpen = true;
        }
    }

    public void Close()
    {
        mOpen = false;
    }
}
