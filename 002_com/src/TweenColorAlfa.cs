using UnityEngine;

/// <summary>
/// Tweens the alpha of the object's widget (or of all widgets under it with includeChildren).
/// The values are percentages: 100 is opaque, 0 is transparent.
/// </summary>
public class TweenColorAlfa : UITweener
{
    public float from = 100f;
    public float to = 0f;
    public bool includeChildren;

    private float _alfa = 100f;

    /// <summary>
    /// Current alpha in percent; setting it applies it to the widgets at once.
    /// </summary>
    public float alfa
    {
        get { return _alfa; }
        set
        {
            _alfa = value;
            float alpha = Mathf.Clamp01(value / 100f);
            if (includeChildren) {
                foreach (UIWidget widget in GetComponentsInChildren<UIWidget>()) {
                    widget.alpha = alpha;
                }
            }
            else {
                UIWidget widget = GetComponent<UIWidget>();
                if (widget != null) {
                    widget.alpha = alpha;
                }
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        alfa = Mathf.Lerp(from, to, factor);
    }
}
