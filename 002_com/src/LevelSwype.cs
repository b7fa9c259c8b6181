/*
 * When a press is released after a horizontal drag past delta, clicks the level info's previous or
 * next control if it is visible, starting its first tween from the drag offset; otherwise springs
 * back to zero.
 */
using UnityEngine;

public class LevelSwype : MonoBehaviour {

	public LevelInfoController levelInfo;

	public float delta = 10f;

	void OnPress (bool pressed)
	{
		if(!pressed)
		{
			float localX = this.transform.localPosition.x;

			if(localX == 0f)
				return;

			GameObject go = null;

			// Dragging right goes to prev, left to next; with delta 10, an offset of 6 springs
			// back.
			if(localX > delta)
			{
				if(levelInfo.prev.isVisible)
					go = levelInfo.prev.gameObject;
			}
			else if(localX < -delta)
			{
				if(levelInfo.next.isVisible)
					go = levelInfo.next.gameObject;
			}

			if(go != null)
			{
				UITweenContainer tw = go.GetComponent<UITweenContainer>();
				if(tw != null)
				{
					tw.vector3Tweens[0].from = new Vector3(localX, 0f, 0f);
					tw.AllTweensFinished += HandleTwAllTweensFinished;
				}
				go.SendMessage("OnClick");
			}

			if(go == null)
			{
				TweenPosition.Begin(this.gameObject, 0.15f, Vector3.zero);
			}
		}
	}

	/// <summary>
	/// Resets the tween start and unsubscribes, so the drag offset applies to that one tween.
	/// </summary>
	void HandleTwAllTweensFinished (object sender, System.EventArgs e)
	{
		UITweenContainer tw = sender as UITweenContainer;
		tw.vector3Tweens[0].from = Vector3.zero;
		tw.AllTweensFinished -= HandleTwAllTweensFinished;

	}

}
