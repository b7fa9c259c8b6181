/*
 * Extends the button with an extra image sprite, found as a child named "Image" when unassigned.
 * It follows the same pattern as the base class: Start saves the image's current colour and sprite
 * name for each property that imageDisabledSettings uses, and the change handlers apply the saved
 * enabled look or the disabled look. Each override does its own work around the base call, so the
 * label, background and collider behave as in the plain button.
 */
using UnityEngine;

public class UIButtonWithImageController : UIButtonController
{
    [System.Serializable]
    public class BtnImageSettings
    {
        public bool useColor;
        public Color color;
        public bool useSpriteName;
        public string spriteName;
    }

    public UISprite image;
    public BtnImageSettings imageDisabledSettings;

    private BtnImageSettings _imageEnabledSettings;

    protected override void Awake()
    {
        // The base Awake runs first so the background, label and collider are resolved before the
        // image lookup.
        base.Awake();
        if (image == null) {
            Transform t = transform.FindChild("Image");
            if (t != null) {
                image = t.GetComponent<UISprite>();
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        if (imageDisabledSettings != null) {
            _imageEnabledSettings = new BtnImageSettings();
            if (imageDisabledSettings.useColor && image != null) {
                _imageEnabledSettings.useColor = true;
                _imageEnabledSettings.color = image.color;
            }
            if (imageDisabledSettings.useSpriteName && image != null) {
                _imageEnabledSettings.useSpriteName = true;
                _imageEnabledSettings.spriteName = image.spriteName;
            }
        }
    }

    protected override void OnIsVisibleChanged(bool raiseEvent)
    {
        if (image != null) {
            image.enabled = isVisible;
        }
        base.OnIsVisibleChanged(raiseEvent);
    }

    protected override void OnIsEnabledChanged(bool raiseEvent)
    {
        // Before Start there is no saved enabled look, so only disabling is applied then.
        // Re-enabling leaves the image as it is.
        if (imageDisabledSettings != null && (!isEnabled || _imageEnabledSettings != null)) {
            BtnImageSettings data = isEnabled ? _imageEnabledSettings : imageDisabledSettings;
            if (data.useColor && image != null) {
                // A running TweenColor on the image is stopped before the disabled colour is set,
                // so the tween cannot replace it.
                if (!isEnabled) {
                    TweenColor tween = image.GetComponent<TweenColor>();
                    if (tween != null) {
                        tween.enabled = false;
                    }
                }
                image.color = data.color;
            }
            if (data.useSpriteName && image != null) {
                image.spriteName = data.spriteName;
            }
        }
        base.OnIsEnabledChanged(raiseEvent);
    }
}
