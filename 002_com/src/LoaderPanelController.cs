/*
 * Drives a loading screen. Awake finds a global "LoaderPB" slider with its "Label" child, plus a
 * "ToolTip" label under this object, and the properties then write progress and text into those
 * widgets. LateUpdate pins info's transform at (0, 50, 0) every frame, undoing any other
 * placement.
 */
using UnityEngine;

public class LoaderPanelController : Mediator
{
    // var
    private float _progressValue;
    private string _textForLabel;

    // component
    private UISlider _progressBar;
    private UILabel _loadText;
    private UILabel _toolTipText;
	
	private Vector3 _defPos = new Vector3(0, 50, 0);

    // Mediator
    //------------------
    public override void Awake()
    {
        base.Awake();
        GameObject pb = GameObject.Find("LoaderPB");
        if (pb != null)
        {
            _progressBar = pb.GetComponent<UISlider>();
            Transform loadLabelt = pb.transform.FindChild("Label");
            if (loadLabelt != null)
            {
                _loadText = loadLabelt.GetComponent<UILabel>();
            }
        }

        Transform toolTip = transform.FindChild("ToolTip");
        if (toolTip != null)
        {
            _toolTipText = toolTip.GetComponent<UILabel>();
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();
		if( null != info.transform )
		{
			if( info.transform.localPosition != _defPos )
			{
				info.transform.localPosition = _defPos;
			}
		}
    }	
	
	private void OnAllDefaultResourcesDidLoad(object sender, System.EventArgs e)
	{	
	}
    // Interface
    //--------------
    public float ProgressValue
    {
        get { return _progressValue; }
        set
        {
            _progressValue = value;
            // Needs Awake to have found the slider; this setter has no null check.
            _progressBar.sliderValue = _progressValue;
        }
    }

    public string LabelText
    {
        get { return _textForLabel; }
        set
        {
            _textForLabel = value;
            _loadText.text = _textForLabel;
            // Random.Range with int bounds excludes the maximum, so one of keys _0 to _8 is
            // picked, a fresh one on every set.
            _toolTipText.text = Localization.instance.Get("#LOAD_TOOL_TIP_" + Random.Range(0, 9));
        }
    }
	
    public string LabelTextNoTooltip
    {
        get { return _textForLabel; }
        set
        {
            _textForLabel = value;
            // Same as LabelText but leaves the current tool tip in place.
            _loadText.text = _textForLabel;
        }
    }
	
}
