/*
 * Sets up a UILabel: it picks a font for the screen height from LabelViewSizeList, makes the label
 * pixel perfect, and applies the inverse of the list's global scale to ownerScale.
 */
using UnityEngine;

public class LabelView : MonoBehaviour
{
	public Transform ownerScale;

	bool activeKostil;
	// Use this for initialization
	void Start () {
		
		Camera go_camera = NGUITools.FindCameraForLayer(gameObject.layer);
		LabelViewSizeList sizeList = go_camera.GetComponent<LabelViewSizeList>();
		UIFont font = sizeList.GetLabelFont();
		UILabel label = GetComponent<UILabel>();

		label.font = font;
		label.MakePixelPerfect();
		label.MakePositionPerfect();

		Vector3 currentScale = sizeList.targetScale.localScale;
		// If targetScale is 0.5, ownerScale becomes 2, cancelling the shrink for this label's
		// branch.
		Vector3 replaceScale = new Vector3( 1.0f / currentScale.x, 1.0f / currentScale.y, 1.0f);

		if( ownerScale )
			ownerScale.localScale = replaceScale;
	}

	void Update()
	{
		// The text is lowercased only on the first Update.
		if (!activeKostil)
		{
			activeKostil=true;
			UILabel _label = GetComponent<UILabel>();
			_label.text = _label.text.ToLower();
		}

	}
}
