using System;
using UnityEngine;

/// <summary>
/// Base of the game's NGUI controls (buttons, image checkboxes): a visible and an enabled flag
/// with change events, and a Click event raised from NGUI's OnClick message.
/// The public fields can be set directly (inspector, or code); Update notices the change and
/// applies it. The properties apply the change at once.
/// </summary>
public class UIControl : MonoBehaviour
{
    public event EventHandler IsVisibleChanged;
    public event EventHandler IsEnabledChanged;
    public event EventHandler Click;

    public bool isVisible = true;
    public bool isEnabled = true;

    /// <summary>
    /// Last applied values; null until first applied, so the first Update draws the initial state.
    /// </summary>
    private bool? _prevIsVisible;
    private bool? _prevIsEnabled;

    public bool IsVisible
    {
        get { return isVisible; }
        set
        {
            bool changed = isVisible != value || _prevIsVisible != value;
            isVisible = value;
            if (changed) {
                _prevIsVisible = value;
                OnIsVisibleChanged(true);
            }
        }
    }

    public bool IsEnabled
    {
        get { return isEnabled; }
        set
        {
            bool changed = isEnabled != value || _prevIsEnabled != value;
            isEnabled = value;
            if (changed) {
                _prevIsEnabled = value;
                OnIsEnabledChanged(true);
            }
        }
    }

    /// <summary>
    /// Applies flags changed through the fields. The event is raised only for a real change, not
    /// for the first drawing of the initial state.
    /// </summary>
    protected virtual void Update()
    {
        if (_prevIsVisible != isVisible) {
            bool raise = _prevIsVisible.HasValue;
            _prevIsVisible = isVisible;
            OnIsVisibleChanged(raise);
        }
        if (_prevIsEnabled != isEnabled) {
            bool raise = _prevIsEnabled.HasValue;
            _prevIsEnabled = isEnabled;
            OnIsEnabledChanged(raise);
        }
    }

    /// <summary>
    /// Draws the flag's current value (subclasses draw first, then call this); the drawn value
    /// becomes the last applied one, also when a subclass draws it outside Update.
    /// </summary>
    protected virtual void OnIsVisibleChanged(bool raiseEvent)
    {
        _prevIsVisible = isVisible;
        if (raiseEvent && IsVisibleChanged != null) {
            IsVisibleChanged(this, EventArgs.Empty);
        }
    }

    protected virtual void OnIsEnabledChanged(bool raiseEvent)
    {
        _prevIsEnabled = isEnabled;
        if (raiseEvent && IsEnabledChanged != null) {
            IsEnabledChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// NGUI's click message; a hidden or disabled control does not report clicks.
    /// </summary>
    protected virtual void OnClick()
    {
        if (enabled && isEnabled && isVisible && Click != null) {
            Click(this, EventArgs.Empty);
        }
    }
}
