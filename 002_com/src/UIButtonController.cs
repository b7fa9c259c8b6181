/*
 * Runs a button's look from the visible and enabled flags of UIControl. Awake finds the label and
 * background by child name when they aren't assigned. Start saves the current background colour,
 * font colour and sprite name for each property that disabledSettings uses, so there is an enabled
 * look to return to. The two change handlers then switch the widgets and the collider. The
 * collider takes clicks only while the button is both visible and enabled.
 */
using UnityEngine;

public class UIButtonController : UIControl
{
    /// <summary>
    /// Each use flag decides whether its value is applied. Values whose flag is false are ignored.
    /// </summary>
    [System.Serializable]
    public class BtnSettings
    {
        public bool useColor;
        public Color color;
        public bool useFontColor;
        public Color fontColor;
        public bool useSpriteName;
        public string spriteName;
    }

    public UILabel label;
    public UISprite background;
    public Collider eventCollider;
    public BtnSettings disabledSettings;

    /// <summary>
    /// This is saved in Start and holds only the properties that disabledSettings uses. It stays
    /// null until Start has run.
    /// </summary>
    private BtnSettings _enabledSettings;

    public string Text
    {
        get { return label != null ? label.text : null; }
        set
        {
            if (label != null) {
                label.text = value;
            }
        }
    }

    protected virtual void Awake()
    {
        if (eventCollider == null) {
            eventCollider = GetComponent<Collider>();
        }
        if (background == null) {
            // FindChild searches direct children only, so the widgets must be named exactly
            // "Background" and "Label".
            Transform background1 = transform.FindChild("Background");
            if (background1 != null) {
                background = background1.GetComponent<UISprite>();
            }
        }
        if (label == null) {
            Transform label1 = transform.FindChild("Label");
            if (label1 != null) {
                label = label1.GetComponent<UILabel>();
            }
        }
    }

    protected virtual void Start()
    {
        if (disabledSettings != null) {
            // The enabled look is captured from the widgets as they are at Start, so changes made
            // to them before Start become the restored look.
            _enabledSettings = new BtnSettings();
            if (disabledSettings.useColor && background != null) {
                _enabledSettings.useColor = true;
                _enabledSettings.color = background.color;
            }
            if (disabledSettings.useFontColor && label != null) {
                _enabledSettings.useFontColor = true;
                _enabledSettings.fontColor = label.color;
            }
            if (disabledSettings.useSpriteName && background != null) {
                _enabledSettings.useSpriteName = true;
                _enabledSettings.spriteName = background.spriteName;
            }
        }
    }

    protected override void OnIsVisibleChanged(bool raiseEvent)
    {
        if (label != null) {
            label.enabled = isVisible;
        }
        if (background != null) {
            background.enabled = isVisible;
        }
        if (eventCollider != null) {
            // Both flags are checked here so that showing a disabled button does not make it
            // clickable.
            eventCollider.enabled = isVisible && isEnabled;
        }
        base.OnIsVisibleChanged(raiseEvent);
    }

    protected override void OnIsEnabledChanged(bool raiseEvent)
    {
        if (eventCollider != null) {
            eventCollider.enabled = isVisible && isEnabled;
        }
        // _enabledSettings is created in Start: before it, enabling has no saved look to restore.
        if (disabledSettings != null && (!isEnabled || _enabledSettings != null)) {
            BtnSettings data = isEnabled ? _enabledSettings : disabledSettings;
            if (data.useSpriteName && background != null) {
                background.spriteName = data.spriteName;
            }
            if (data.useColor && background != null) {
                // When disabling, any TweenColor on the widget is switched off first so it does
                // not keep driving the colour over the disabled one.
                if (!isEnabled) {
                    TweenColor tween = background.GetComponent<TweenColor>();
                    if (tween != null) {
                        tween.enabled = false;
                    }
                }
                background.color = data.color;
            }
            if (data.useFontColor && label != null) {
                if (!isEnabled) {
                    TweenColor tween = label.GetComponent<TweenColor>();
                    if (tween != null) {
                        tween.enabled = false;
                    }
                }
                label.color = data.fontColor;
            }
        }
        base.OnIsEnabledChanged(raiseEvent);
    }
}
