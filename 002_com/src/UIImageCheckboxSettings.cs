/*
 * Draws a separate target sprite for a UIImageCheckbox by listening to its checked, enabled and
 * visible events. Awake subscribes and OnDestroy removes the same three handlers. OnEnable redraws
 * at once, so the target is correct even if no event has fired yet. The sprite name and colour are
 * chosen from the four combinations of isChecked and isEnabled. Visibility follows the checkbox's
 * isVisible.
 */
using System;
using UnityEngine;

public class UIImageCheckboxSettings : MonoBehaviour
{
    public Color trueColor = Color.white;
    public Color disabledTrueColor = Color.white;
    public Color falseColor = Color.white;
    public Color disabledFalseColor = Color.white;
    public UIImageCheckbox checkbox;
    public UISprite target;
    public string falseSprite;
    public string trueSprite;
    public string disabledFalseSprite;
    public string disabledTrueSprite;

    private void Awake()
    {
        if (checkbox == null) {
            // When no checkbox is assigned, one on the same GameObject is used. If none is found,
            // no handlers are attached.
            checkbox = GetComponent<UIImageCheckbox>();
        }
        if (checkbox != null) {
            checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
            checkbox.IsEnabledChanged += HandleCheckboxIsEnabledChanged;
            checkbox.IsVisibleChanged += HandleCheckboxIsVisibleChanged;
        }
    }

    private void OnEnable()
    {
        // The handlers ignore their arguments, so null is passed. Awake has already run at this
        // point, so the checkbox is resolved.
        HandleCheckboxIsVisibleChanged(null, null);
        HandleCheckboxIsEnabledChanged(null, null);
    }

    void HandleCheckboxIsVisibleChanged(object sender, EventArgs e)
    {
        if (target != null) {
            target.enabled = checkbox.isVisible;
        }
    }

    void HandleCheckboxIsEnabledChanged(object sender, EventArgs e)
    {
        if (target != null) {
            if (checkbox.isChecked) {
                target.spriteName = checkbox.isEnabled ? trueSprite : disabledTrueSprite;
                target.color = checkbox.isEnabled ? trueColor : disabledTrueColor;
                // MakePixelPerfect resizes the sprite to fit the newly chosen sprite name.
                target.MakePixelPerfect();
            }
            else {
                target.spriteName = checkbox.isEnabled ? falseSprite : disabledFalseSprite;
                target.color = checkbox.isEnabled ? falseColor : disabledFalseColor;
                target.MakePixelPerfect();
            }
        }
    }

    void HandleCheckboxIsCheckedChanged(object sender, EventArgs e)
    {
        // A change in checked state needs the same sprite and colour choice, so the enabled
        // handler is reused.
        HandleCheckboxIsEnabledChanged(sender, e);
    }

    void OnDestroy()
    {
        if (checkbox != null) {
            checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
            checkbox.IsEnabledChanged -= HandleCheckboxIsEnabledChanged;
            checkbox.IsVisibleChanged -= HandleCheckboxIsVisibleChanged;
        }
    }
}
