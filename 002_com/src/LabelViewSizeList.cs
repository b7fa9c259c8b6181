/*
 * Derives a global UI scale and a screen height from the screen size against a 2048x1536 base. It
 * applies the scale to targetScale and serves fonts by height band through GetLabelFont. Setting
 * makeHD rebuilds the bands once on the next Update.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class LabelViewSizeList : MonoBehaviour {
	
	private float _screenHeight;

	public float baseScreenWidth = 2048;
	public float baseScreenHeight = 1536;

	public bool runSourceSize;

	
	public UIFont defaultFont;
	public LabelData[] labelList;
	public Transform targetScale;
	
	public Transform screenBtn;

	public bool makeHD;
	
	void Awake ()
	{
	    Vector2 screenSize;

        if (!runSourceSize)
        {
            screenSize = new Vector2(Screen.width, Screen.height);
        }
        else
        {
            screenSize = new Vector2(2048, 1536);
        }

	    _screenHeight = screenSize.y;

			// The height is capped by what the width allows at the base aspect. At 1920x1080, the
			// cap is 1440, so the height stays 1080 and the scale is about 0.703. At 1024x1024,
			// the cap is 768 and the scale is 0.5.
			float baseBy_X_BaseByScreen = (screenSize.x/baseScreenWidth)*baseScreenHeight;
			if (baseBy_X_BaseByScreen<_screenHeight) _screenHeight = baseBy_X_BaseByScreen;
		
		float _resizeKoef = _screenHeight/baseScreenHeight;
		
		targetScale.localScale = new Vector3(_resizeKoef,_resizeKoef,1);

		if (screenBtn)
		{
			// Sizes screenBtn to the full pixel dimensions.
			screenBtn.localScale=new Vector3(screenSize.x,screenSize.y,1);
		}
	}

	public UIFont GetLabelFont()
	{
		foreach (LabelData label in labelList)
		{
			// The first entry whose inclusive range holds the height wins. If none matches,
			// defaultFont is returned.
			if (label.sizeHeightMin<=_screenHeight && label.sizeHeightMax>=_screenHeight)
				return label.labelPref;
		}
		return defaultFont;
	}

	void Update()
	{
		if (makeHD)
		{
			
			ArrangeGUI();
			makeHD=false;
		}
	}

	void ArrangeGUI()
	{
		baseScreenHeight = 1536;

		// Four contiguous bands cover heights 100 to 1536. No font is assigned to them here.
		LabelData[] dataArray = new LabelData[4];

		 LabelData _label = new LabelData();
			_label.sizeHeightMin = 100;
			_label.sizeHeightMax = 768;
			dataArray[0] = _label;

		_label = new LabelData();
		_label.sizeHeightMin = 769;
		_label.sizeHeightMax = 1024;
		dataArray[1] = _label;

		_label = new LabelData();
		_label.sizeHeightMin = 1025;
		_label.sizeHeightMax = 1200;
		dataArray[2] = _label;

		_label = new LabelData();
		_label.sizeHeightMin = 1201;
		_label.sizeHeightMax = 1536;
		dataArray[3] = _label;


		labelList = dataArray;

		targetScale = GameObject.Find("ComicsBook").transform;
	}

	[System.Serializable]
	public class LabelData
	{
		public UIFont labelPref;
		public int sizeHeightMin=100;
		public int sizeHeightMax=100;
			
	}
	
}
