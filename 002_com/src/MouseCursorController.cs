/*
 * Replaces the system cursor with an NGUI cursor sprite, chosen each frame from what UICamera
 * hovers. Update forces the cursor object to z -215, hides the system cursor, and then picks a
 * sprite. Past the screen edge, the sprite goes transparent and the system cursor returns. Over a
 * CameraManager it shows an arrow, or a grab hand while the left button is down, and over the card
 * drag components a hand or grab hand. Over UIButtonColor or UIControl it shows the hover arrow;
 * otherwise it shows the plain arrow.
 */
using UnityEngine;

public class MouseCursorController : Mediator
{
    public static string CURSOR_ARROW = "cursor_arrows";
    public static string CURSOR_ARROW_OVER = "cursor_arrows_over";
    public static string CURSOR_HAND = "cursor_hand";
    public static string CURSOR_HAND_GRAB = "cursor_hand_grab";
    public static string NO_CURSOR = "Transparent";

    public UIAtlas atlas;
    public Vector3 lPos;
    public bool showInEditor = true;

    public override void Awake()
    {
        base.Awake();
        Screen.showCursor = false;
    }

    public override void Update()
    {
        base.Update();

        lPos = info.transform.localPosition;
        lPos.z = -215;
        info.transform.localPosition = lPos;

        // Hidden first on every frame, so the system cursor shows only in frames where an
        // offscreen branch turns it back on.
        Screen.showCursor = false;

        if (null != UICamera.hoveredObject)
        {
            //offscreen
            if (Mathf.Abs(lPos.y) > Screen.height / 2 - 1 || (Mathf.Abs(lPos.x) > Screen.width / 2 - 1 && !Screen.fullScreen))
            {
                UICursor.Set(atlas, MouseCursorController.NO_CURSOR);
                Screen.showCursor = true;
            }
            else
                //cameramanager
                if (null != UICamera.hoveredObject.GetComponent<CameraManager>())
			    {
                    info.transform.localPosition = lPos;
				    // Holding the left button over the camera area switches the sprite to the grab
				    // hand.
				    if(!Input.GetMouseButton(0))UICursor.Set(atlas, CURSOR_ARROW );else UICursor.Set(atlas, CURSOR_HAND_GRAB);
			    }
                else
                    //dragbles
                    if (null != UICamera.hoveredObject.GetComponent<SessionDeckCardUIButton>()
                        || null != UICamera.hoveredObject.GetComponent<MediumCardController>()
                        || null != UICamera.hoveredObject.GetComponent<ViewDeckItem>()
                        || null != UICamera.hoveredObject.GetComponent<DragCardController>())
                    {
                        if (Input.GetMouseButton(0))
                        {
                            UICursor.Set(atlas, MouseCursorController.CURSOR_HAND_GRAB);
                        }
                        else
                        {
                            UICursor.Set(atlas, MouseCursorController.CURSOR_HAND);
                        }
                        info.transform.localPosition = lPos;
                    }
                    else
                        if (null != UICamera.hoveredObject.GetComponent<UIButtonColor>()
                         || null != UICamera.hoveredObject.GetComponent<UIControl>()
                            )
                        {
                             UICursor.Set(atlas, MouseCursorController.CURSOR_ARROW_OVER);
                             info.transform.localPosition = lPos;
                        }
                        else
                        {
                            UICursor.Set(atlas, MouseCursorController.CURSOR_ARROW);
                            info.transform.localPosition = lPos;
                        }
        }
        else
            if ((Mathf.Abs(lPos.y) > Screen.height / 2 - 1 || Mathf.Abs(lPos.x) > Screen.width / 2 - 1) && !Screen.fullScreen)
            {
                UICursor.Set(atlas, MouseCursorController.NO_CURSOR);
                Screen.showCursor = true;
		    }
            else
            {
                UICursor.Set(atlas, MouseCursorController.CURSOR_ARROW);
                gameObject.transform.localPosition = lPos;
            }
    }
}
