/*
 * Sizes a sliced background around a multiline label and places an optional continue label and OK
 * button relative to it. The layout runs again every frame until CompleteTween sets tweenComplete
 * and does a final pass.
 */
using UnityEngine;

public class HelperController : MonoBehaviour
{
	public UISprite circle;
	public UISprite decor;
	public UISlicedSprite field;
	public UILabel label;
	public UILabel continueLabel;
	public GameObject okButton;
	
	public int labelW = 400;
	public int widthOffset = 45;
	public int heightOffset = 70;
	
	private float _height;
	
	public bool tweenComplete;
	
	// Use this for initialization
	void Start ()
	{
		tweenComplete = false;
		ArrangeGUI();
	}
	
	public void CompleteTween()
	{
		tweenComplete = true;
		ArrangeGUI();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!tweenComplete)
		{
			ArrangeGUI();
		}
	}
	
	void ArrangeGUI()
	{
		Vector2 labelTextSize = TextUtils.GetMultilineTextFieldRect(label, labelW);
		// Padding is added on both sides: text measuring 300 by 60, with the default offsets,
		// gives a field of 390 by 200.
		field.transform.localScale = new Vector3(labelTextSize.x + widthOffset*2, labelTextSize.y + heightOffset*2, 1);
		if (null != continueLabel)
		{
		continueLabel.transform.localPosition = new Vector3(field.transform.localPosition.x + field.transform.localScale.x/2, label.transform.localPosition.y - labelTextSize.y - 13, 0);
		}
		if (okButton != null)
		{
			okButton.transform.localPosition = new Vector3(field.transform.localPosition.x + field.transform.localScale.x/2, field.transform.localPosition.y - field.transform.localScale.y + 17, 0);
		}
	}
}
