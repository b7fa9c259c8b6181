/*
 * Contract for touch input receivers. Each handler gets the Finger or pair of Fingers involved, or
 * no argument for cancel and release-all, and every handler returns a bool.
 */
using UnityEngine;

namespace com.fenbenix.td.utils.touch
{
	public interface ITouchable
	{
		bool OnTouch(com.fenbenix.td.utils.touch.Finger finger);
		bool OnTap(com.fenbenix.td.utils.touch.Finger finger);
		bool OnMoved(com.fenbenix.td.utils.touch.Finger finger);
		bool OnMoved(com.fenbenix.td.utils.touch.Finger fingerOne, com.fenbenix.td.utils.touch.Finger fingerTwo);
		bool OnCancel();
		bool OnReleaseAll();

		bool OnDoubleTap(com.fenbenix.td.utils.touch.Finger finger);
		bool OnHold(com.fenbenix.td.utils.touch.Finger finger);
		
	}
}
