using UnityEngine;

/// <summary>
/// Measures the text of NGUI labels in the label's parent space (the label's scale is its font
/// size in NGUI, so relativeSize times scale gives units on screen).
/// </summary>
public static class TextUtils
{
    /// <summary>
    /// Width of the label's text as it is printed now.
    /// </summary>
    public static float GetPrintedWidth(UILabel label)
    {
        if (label == null || string.IsNullOrEmpty(label.text)) {
            return 0f;
        }
        return label.relativeSize.x * label.transform.localScale.x;
    }

    /// <summary>
    /// Size of the label's text when wrapped to the given width. The label keeps its own line
    /// width afterwards.
    /// </summary>
    public static Vector2 GetMultilineTextFieldRect(UILabel label, int width)
    {
        if (label == null || string.IsNullOrEmpty(label.text)) {
            return Vector2.zero;
        }
        int oldLineWidth = label.lineWidth;
        label.lineWidth = width;
        Vector2 size = label.relativeSize;
        label.lineWidth = oldLineWidth;
        Vector3 scale = label.transform.localScale;
        return new Vector2(size.x * scale.x, size.y * scale.y);
    }

    /// <summary>
    /// Height of the label's text when wrapped to the given width.
    /// </summary>
    public static float GetMultilineTextFieldHeight(UILabel label, int width)
    {
        return GetMultilineTextFieldRect(label, width).y;
    }

    /// <summary>
    /// The string with its first letter in upper case ("damage" gives "Damage").
    /// </summary>
    public static string FirstLetterToUpper(string text)
    {
        if (string.IsNullOrEmpty(text)) {
            return text;
        }
        return char.ToUpper(text[0]) + text.Substring(1);
    }
}
