using UnityEngine;

/// <summary>
/// Locks the NGUI input of the whole UI: while locked every UICamera is disabled, so no click,
/// hover or drag reaches the widgets.
/// </summary>
public static class GUIUtils
{
    /// <summary>
    /// True while LockUICamera(true) is in force.
    /// </summary>
    public static bool IsLocked { get; private set; }

    public static void LockUICamera(bool isLock)
    {
        IsLocked = isLock;
        foreach (UICamera uiCamera in UICamera.list.ToArray()) {
            if (uiCamera != null) {
                uiCamera.enabled = !isLock;
            }
        }
    }
}
