/*
 * Forwards NGUI press, drag and scroll events on this object to the linked ListSlide, only while
 * this component is enabled and its object active.
 */
using UnityEngine;

public class ListSlidePusher : MonoBehaviour
{
	public ListSlide listSlide;
	
	private void OnPress (bool pressed)
	{
		if (enabled && gameObject.active && listSlide != null) listSlide.Press(pressed);
	}

    private void OnDrag (Vector2 delta)
	{
		if (enabled && gameObject.active && listSlide != null) listSlide.Drag(delta);
	}
	
    private void OnScroll (float delta)
	{
		if (enabled && gameObject.active && listSlide != null) listSlide.Scroll(delta);
	}
}
