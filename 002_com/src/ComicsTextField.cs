/*
 * Fits a background sprite around a multiline label, and scales the owning transform to cancel a
 * shared target scale. Start takes the label font and the target scale from the LabelViewSizeList
 * on the camera that renders this layer. The first Update lowercases the text. Layout then runs on
 * any frame where _tweenComplete is false, and ArrangeGUI sets it true again, so layout runs once
 * per reset.
 */
using UnityEngine;

public class ComicsTextField : MonoBehaviour
{
	public UISlicedSprite _backGround;
	public UILabel _text;
	public UISprite _arrow;
	
	public Transform ownerScale;
	
	public int labelWidth = 400;
	public int widthOffset = 20;
	public int heightOffset = 15;
	
	public bool _tweenComplete;
	
	Vector3 relScale;
	Vector3 saveArrowScale;

  	private bool activeKostil = false;

	// Use this for initialization
	void Start ()
	{
		_tweenComplete = false;
		if (_arrow)
			saveArrowScale = _arrow.transform.localScale;
		
		Camera c = NGUITools.FindCameraForLayer(gameObject.layer);
		LabelViewSizeList viewSizeList = c.GetComponent<LabelViewSizeList>();
		UIFont font = viewSizeList.GetLabelFont(); 
		if (_text)
		{
			_text.font = font;
			_text.MakePixelPerfect();
			_text.MakePositionPerfect();
		}
		
		relScale = viewSizeList.targetScale.localScale;
		// Inverse of the target scale: a target x scale of 0.5 gives ownerScale 2, so the two
		// cancel out.
		Vector3 localScale = new Vector3(1f/relScale.x, 1f/relScale.y, 1);
		if (ownerScale)
		{
			ownerScale.localScale = localScale;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	    if (!activeKostil)
	    {
	      activeKostil = true;
	      if (_text)
	      {
            _text.text = _text.text.ToLower();
          }
	    }
		if (!_tweenComplete)
		{
			ArrangeGUI();
		}
	}
	
	void ArrangeGUI()
	{
		_tweenComplete = true;
		// Line width grows with the target scale: labelWidth 400 and relScale.x 0.5 give a width
		// of 400.
		int width = Mathf.CeilToInt(labelWidth * (relScale.x * 2));
		if (_text)
		{
			_text.lineWidth = width;
		}
		Vector2 labelRect = TextUtils.GetMultilineTextFieldRect(_text, width);
		if (_arrow)
		{
			_arrow.transform.localScale = new Vector3(saveArrowScale.x*relScale.x, saveArrowScale.y, saveArrowScale.z);
		}
		if (_backGround)
		{
			_backGround.transform.localScale = new Vector3(labelRect.x + widthOffset*relScale.x*2, labelRect.y + heightOffset*relScale.x*2, 1);
		}
		if (_text)
		{
			_text.transform.localPosition = new Vector3(-labelRect.x / 2, _text.transform.localPosition.y, _text.transform.localPosition.z);
		}
	}
}
