/*
 * Wraps a background sprite, an icon sprite and a label, so callers can set the text and the
 * icon's sprite name and show or hide all three together. Text and Icon return null, and ignore
 * writes, when their widget is not assigned.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IconTextFieldController : MonoBehaviour
{
    public UISprite bg;
    public UISprite icon;
    public UILabel label;

    public float xLabelOffset;
    public float yLabelOffset;
    public float xIconOffset;
    public float yIconOffset;
    public bool isArrange = false;
    public bool isShowIcon = true;

    public string Text
    {
        get
        {
            return label != null ? label.text : null;
        }
        set
        {
            if (label != null)
            {
                label.text = value;
            }
        }
    }

    public string Icon
    {
        get
        {
            return icon != null ? icon.spriteName : null;
        }
        set
        {
            if (icon != null)
            {
                icon.spriteName = value;
            }
        }
    }

    private void Awake()
    {
    }

    void Arrange()
    {
    }

    public void Show(bool show)
    {
        if (null != icon) icon.enabled = show;
        if (null != bg) bg.enabled = show;
        if (null != label) label.enabled = show;
        // isShowIcon records the last value passed to Show, even when some widgets are unassigned.
        isShowIcon = show;
    }
}
