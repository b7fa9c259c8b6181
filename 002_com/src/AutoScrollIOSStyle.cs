/*
 * Each frame, while the draggable panel cannot scroll horizontally and no touch or left mouse
 * button is down, springs the panel back toward the local position captured on its first Update,
 * shifts the clip range by the opposite amount and refreshes the scrollbars.
 */
using UnityEngine;

public class AutoScrollIOSStyle : IgnoreTimeScale
{
	Vector3 hashPosition;
	SpringPanel sp;
	UIDraggablePanel dragPanel;
	UIPanel panel;

	bool hash;

	void Start()
	{
		dragPanel = GetComponent<UIDraggablePanel>();
		panel = GetComponent<UIPanel>();
	}

	void Update()
	{
		if (!hash)
		{
			hash = true;
			hashPosition = transform.localPosition;	
		}
		if (sp==null)
		{
			sp = GetComponent<SpringPanel>();
		}
		if (sp!=null && !dragPanel.shouldMoveHorizontally)
		{
			sp.enabled = false;
		}

		bool isOperation = false;

		if (Input.touchCount > 0 || Input.GetMouseButton(0))
		{
			isOperation = true;
		}

		if (!dragPanel.shouldMoveHorizontally && !isOperation)
		{
			float dt = Time.deltaTime;
			Vector3 oldVec = transform.localPosition;
			Vector3 v = NGUIMath.SpringLerp(transform.localPosition, hashPosition, 1f, dt*5);

			transform.localPosition = v;
			Vector3 dv = transform.localPosition - oldVec;

			Vector4 cr = panel.clipRange;
			// Moving the clip by minus the step keeps the visible window still while the content
			// moves.
			cr.x -= dv.x;
			cr.y -= dv.y;

			panel.clipRange = cr;

			if (dragPanel != null)
				dragPanel.UpdateScrollbars(false);
		}

	}

}
