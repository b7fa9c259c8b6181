/*
 * Runs a checkbox that swaps its sprite and colours by checked and enabled state and can act as a
 * radio group. Update compares isChecked with the last applied value, so changes made straight to
 * the field, including in the editor, are picked up. SetState stores the state, clears the other
 * members of the same radio group, redraws through OnIsEnabledChanged without raising that event,
 * and fires IsCheckedChanged only on a real change. Clicks toggle the box, but a checked radio
 * button cannot be cleared by clicking.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/Image Checkbox")]
public class UIImageCheckbox : UIControl
{
    [System.Serializable]
    public class ImageCheckboxSettings
    {
        public bool useColor;
        public Color color;
        public bool useFontColor;
        public Color fontColor;
    }
    public event EventHandler IsCheckedChanged;

    public Collider eventCollider;
    public UILabel label;
    public UISprite target;
    /// <summary>
    /// The public field can be set from the inspector or from code. Update notices the change and
    /// applies it through SetState.
    /// </summary>
    public bool isChecked = true;
    public Color trueColor = Color.white;
    public Color fontTrueColor = Color.white;
    public Color falseColor = Color.white;
    public Color fontFalseColor = Color.white;
    public string falseSprite;
    public string trueSprite;
    public string disabledFalseSprite;
    public string disabledTrueSprite;
    public Transform radioButtonRoot;
    public bool optionCanBeNone;
    public ImageCheckboxSettings disabledSettings;

    /// <summary>
    /// This starts as null, so the first Update always applies the current state, even when
    /// isChecked matches.
    /// </summary>
    private bool? _prevIsChecked;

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

    private void Awake()
    {
        if (eventCollider == null) {
            eventCollider = GetComponent<Collider>();
        }
        if (target == null) {
            target = GetComponentInChildren<UISprite>();
        }
        if (label == null) {
            Transform label1 = transform.FindChild("Label");
            if (label1 != null) {
                label = label1.GetComponent<UILabel>();
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (_prevIsChecked != isChecked) {
            SetState(isChecked);
        }
    }

    public void SetState(bool state)
    {
        bool hasChanged = isChecked != state;
        _prevIsChecked = state;
        isChecked = state;
        // Only checking clears the others. Each sibling's SetState(false) does not loop back,
        // because that call doesn't enter this branch.
        if (radioButtonRoot != null && isChecked) {
            UIImageCheckbox[] checkboxes = radioButtonRoot.GetComponentsInChildren<UIImageCheckbox>();
            foreach (UIImageCheckbox checkbox in checkboxes) {
                // Children under the root that point at a different root are left alone.
                if (checkbox != this && checkbox.radioButtonRoot == radioButtonRoot) {
                    checkbox.SetState(false);
                }
            }
        }
        // Passing false redraws the visuals without raising IsEnabledChanged.
        OnIsEnabledChanged(false);
        if (hasChanged && IsCheckedChanged != null) {
            IsCheckedChanged(this, EventArgs.Empty);
        }
    }

    protected override void OnIsEnabledChanged(bool raiseEvent)
    {
        // When disabled and disabledSettings is null, the visuals stay as they were last drawn.
        if (isEnabled) {
            if (label != null) {
                label.color = isChecked ? fontTrueColor : fontFalseColor;
            }
            if (target != null) {
                target.spriteName = isChecked ? trueSprite : falseSprite;
                target.color = isChecked ? trueColor : falseColor;
            }
        }
        else if (disabledSettings != null) {
            if (target != null) {
                // The disabled sprite names are applied whenever disabledSettings exists. The
                // colours are applied only where their use flags are set.
                target.spriteName = isChecked ? disabledTrueSprite : disabledFalseSprite;
            }
            if (disabledSettings.useColor && target != null) {
                if (!isEnabled) {
                    TweenColor tween = target.GetComponent<TweenColor>();
                    if (tween != null) {
                        tween.enabled = false;
                    }
                }
                target.color = disabledSettings.color;
            }
            if (disabledSettings.useFontColor && label != null) {
                if (!isEnabled) {
                    TweenColor tween = label.GetComponent<TweenColor>();
                    if (tween != null) {
                        tween.enabled = false;
                    }
                }
                label.color = disabledSettings.fontColor;
            }
        }
        if (eventCollider != null) {
            eventCollider.enabled = isEnabled && isVisible;
        }
        base.OnIsEnabledChanged(raiseEvent);
    }

    protected override void OnIsVisibleChanged(bool raiseEvent)
    {
        if (eventCollider != null) {
            eventCollider.enabled = isEnabled && isVisible;
        }
        if (label != null) {
            label.enabled = isVisible;
        }
        if (target != null) {
            target.enabled = isVisible;
        }
        base.OnIsVisibleChanged(raiseEvent);
    }

    protected override void OnClick()
    {
        base.OnClick();
        if (enabled && isEnabled && isVisible) {
            // In a radio group, clicking an already checked box does nothing, so one option stays
            // selected.
            if (radioButtonRoot == null || !isChecked) {
                SetState(!isChecked);
            }
        }
    }
}
