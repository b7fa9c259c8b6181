/*
 * Lets a key press act as a click on this UI object. Each frame, the key is checked and the press
 * is ignored while the left mouse button is held, while Escape is pressed with the GUI locked, or
 * while the console is active or in free camera. Otherwise a ray is cast at this collider's screen
 * point, and OnClick is sent when the hit object has this object's name.
 */
using UnityEngine;

public class InputController : MonoBehaviour
{
	public KeyCode key;
	private BoxCollider bCollider;
	private ConsoleManager consoleManager;

	private void Start()
	{
		bCollider = GetComponent<BoxCollider>();
		var consoleHolder = GameObject.Find("Console");
		if(consoleHolder)
			consoleManager = (ConsoleManager) consoleHolder.GetComponent(typeof(ConsoleManager));
	}

	private void Update()
	{
		// Keeps retrying to get the collider and skips the frame until one exists.
		if(bCollider == null)
		{
			bCollider = GetComponent<BoxCollider>();
			return;
		}

		if(!Input.GetKeyDown(key))
			return;

		bool lockClick = Input.GetMouseButton(0) || (GUIUtils.IsLocked && key == KeyCode.Escape);
		if(lockClick)
			return;

		if(null != consoleManager && consoleManager.isActive)
			return;
		if (null != consoleManager && consoleManager.freecamera)
			return;
		
		// The viewport result runs from 0 to 1 and is scaled to pixels for the raycast.
		Vector3 viewportMousePos = UICamera.currentCamera.WorldToViewportPoint(bCollider.transform.position);
		
		Vector3 screenMousePos = viewportMousePos;
		screenMousePos.x = viewportMousePos.x * Screen.width;
		screenMousePos.y = viewportMousePos.y * Screen.height;
		
		if(UICamera.Raycast(screenMousePos, ref UICamera.lastHit))
		{
			// Only names are compared, so any object sharing this name also triggers the click.
			if (UICamera.lastHit.transform.gameObject.name == gameObject.name
				&& Input.GetKeyDown(key))
			{
				gameObject.SendMessage("OnClick");
			}
		}
	}
}
