/*
 * Pooled wave icon whose properties switch its sprite, optional background and collider together,
 * and which tells its pool it is free by raising BecameUnused.
 */
using System;
using com.fenbenix.td.utils.pool;
using UnityEngine;

public class WaveIconController : MonoBehaviour, IReusable {
    public UISprite sprite;
    public UISprite background;
    public UITweenContainer tweener;
    public TweenAlpha tween;
    public float width = 63;

    private bool _isVisible;
    public bool IsVisible {
        get { return _isVisible; }
        // The background shows only when the icon is visible and ShowBackground is true. The
        // collider follows visibility, so hidden icons take no clicks.
        set {
            _isVisible = value;
            sprite.enabled = _isVisible;
            if (background != null) {
                background.enabled = _isVisible && _showBackground;
            }
            if (collider != null) {
                collider.enabled = _isVisible;
            }
        }
    }

    private bool _spawn;
    public bool Spawn {
        get { return _spawn; }
        set {
            _spawn = value;
            if (background != null) {
                background.spriteName = value ? "wave_back_01" : "wave_back_02";
            }
        }
    }

    private bool _showBackground = true;
    public bool ShowBackground {
        get { return _showBackground; }
        set {
            _showBackground = value;
            background.enabled = _showBackground;
        }
    }

    public void SetAlpha(float alpha) {
        sprite.alpha = alpha;
        if (background != null) {
            background.alpha = alpha;
        }
    }

    public event EventHandler BecameUnused;

    /// <summary>
    /// Release only raises BecameUnused; isReleasable is true just while something is subscribed to
    /// that event.
    /// </summary>
    public void Release() {
        if (BecameUnused != null)
            BecameUnused(this, EventArgs.Empty);
    }

    public bool isNotPoolable;

    public bool IsNotPoolable {
        get { return isNotPoolable; }
    }

    public bool isReleasable {
        get { return null != BecameUnused; }
    }
}
