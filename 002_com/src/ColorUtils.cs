using UnityEngine;

/// <summary>
/// Colour helpers for groups of NGUI widgets.
/// </summary>
public static class ColorUtils
{
    /// <summary>
    /// Sets the same alpha (0..1) on every widget, keeping their colours.
    /// </summary>
    public static void SetAlpha(UIWidget[] widgets, float alpha)
    {
        if (widgets == null) {
            return;
        }
        foreach (UIWidget widget in widgets) {
            if (widget != null) {
                widget.alpha = alpha;
            }
        }
    }
}
