/*
 * Stores the progress value and label text and pushes each assignment straight to the UISlider and
 * UILabel; the getters return the stored values.
 */
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.achieve;

public class SliderPercentageController : MonoBehaviour {
	private float _progressValue;
	private string _textForLabel;

	public UISlider _progressBar;
	public UILabel _loadText;
	
	private void Awake() {
		
	}

	public float ProgressValue
	{
		get { return _progressValue; }
		set 
		{
			_progressValue = value;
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
		}
	}
}
