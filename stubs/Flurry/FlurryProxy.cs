// Stand-in for the Flurry analytics plug-in (FlurryProxy): events are written to the log instead of being sent.
using UnityEngine;

namespace com.fenbenix.td.utils.flurry
{
	public static class FlurryProxy
	{
		public static void FlurryLogEvent(string eventName)
		{
			Debug.Log("Flurry event: " + eventName);
		}
	}
}
