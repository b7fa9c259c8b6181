/*
 * Lays out an NGUI scroll bar's track and handle: it clamps size and scroll, takes the track's
 * inner extent from its scale minus borders, then places and optionally rescales the handle along
 * that extent. Horizontal bars pin the track at its left edge, and vertical ones at its top. With
 * dontScaleForeground set, the handle keeps its scale and z, and its size is read from the ratio
 * of the two scales.
 */
using UnityEngine;


[ExecuteInEditMode]
[AddComponentMenu("NGUI/Interaction/Scroll Bar Ext")]
public class UIScrollBarExt : UIScrollBar
{
	public bool			dontScaleForeground = false;
	public UIWidget.Pivot	foregroundPivot;
	 override public void ForceUpdate ()
    {
		mIsDirty = false;
		
		if (mBG != null && mFG != null)
		{
			mSize = Mathf.Clamp01 (mSize);
			mScroll = Mathf.Clamp01 (mScroll);
			
			Vector4 bgBorder = mBG.border;
			Vector4 fgBorder = mFG.border;
			// Inner extent is clamped at zero; for example, scale 200 with borders 10 and 10 gives
			// 180.
			Vector2 ps = new Vector2
				(Mathf.Max (0f, mBG.cachedTransform.localScale.x - bgBorder.x - bgBorder.z),
				 Mathf.Max (0f, mBG.cachedTransform.localScale.y - bgBorder.y - bgBorder.w));
			// On inverted bars, a scroll of 0.2 becomes 0.8.
			float dscroll = mInverted ? 1f - mScroll : mScroll;
			
			if (mDir == Direction.Horizontal)
			{
				if (dontScaleForeground)
				mSize = mFG.cachedTransform.localScale.x / mBG.cachedTransform.localScale.x;
				
				Vector2 fgSize = new Vector2 (ps.x * mSize, ps.y);
				mFG.pivot = foregroundPivot;
				mBG.pivot = UIWidget.Pivot.Left;
				mBG.cachedTransform.localPosition = Vector3.zero;
				// The handle moves across the free space ps.x minus fgSize.x. With an inner extent
				// of 180, size 0.25 and dscroll 0.5, it shifts 67.5 beyond the border offset.
				mFG.cachedTransform.localPosition = new Vector3
					(bgBorder.x - fgBorder.x + (ps.x - fgSize.x) * dscroll, 0f,
					dontScaleForeground ? mFG.cachedTransform.localPosition.z : 0f);
				
				if (dontScaleForeground == false)
					mFG.cachedTransform.localScale = new Vector3
					(fgSize.x + fgBorder.x + fgBorder.z, fgSize.y + fgBorder.y + fgBorder.w, 1f);
				
				// Pixel snapping is skipped when the handle is within 0.001 of either end.
				if (dscroll < 0.999f && dscroll > 0.001f)
					mFG.MakePixelPerfect();
			}
			else
			{
				// An unscaled foreground has its size read back from the current scales,
				// e.g. handle y 50 over track y 200 gives 0.25.
				if (dontScaleForeground)
					mSize = mFG.cachedTransform.localScale.y / mBG.cachedTransform.localScale.y;
				
				Vector2 fgSize = new Vector2 (ps.x, ps.y * mSize);
				mFG.pivot = foregroundPivot;
				mBG.pivot = UIWidget.Pivot.Top;
				
				mBG.cachedTransform.localPosition = Vector3.zero;
				// The y offset is negative because the track pivots at its top, so the handle
				// moves downward as dscroll grows.
				mFG.cachedTransform.localPosition = new Vector3
					(0f, -bgBorder.y + fgBorder.y - (ps.y - fgSize.y) * dscroll,
					dontScaleForeground ? mFG.cachedTransform.localPosition.z : 0f);
				
				if (dontScaleForeground == false)
				{
					mFG.cachedTransform.localScale = new Vector3
					(fgSize.x + fgBorder.x + fgBorder.z, fgSize.y + fgBorder.y + fgBorder.w, 1f);
					
					// Here snapping runs only when the handle is rescaled.
					if (dscroll < 0.999f && dscroll > 0.001f)
						mFG.MakePixelPerfect();
				}
			}
		}
    }
	
}
