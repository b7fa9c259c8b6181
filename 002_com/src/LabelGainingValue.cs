/*
 * Animates the number shown in a UILabel towards a new value whenever something else writes a
 * different integer to the label text. Each frame, it compares the text with the last value it
 * wrote itself, and a mismatch becomes the new target. The shown value then steps towards the
 * target at a speed that grows with the remaining gap. fx plays while the value is moving and
 * stops once it matches.
 */
using UnityEngine;

public class LabelGainingValue : MonoBehaviour
{
	public int OnesPerSecond = 30;
	public bool firstInit = false;
	
	public ParticleSystem fx;
	
	
	private UILabel label;
	
	private float _oldValue = 0;
	private int   _newValue = 0;
	private string _prevValue;
	
	#region Unity events
	
	void Awake()
	{
		label = gameObject.GetComponent<UILabel>();
		_prevValue = string.Empty;
		_oldValue = 0;
	}
	
	private void Update()
	{
		bool check = false;
		
		if (firstInit == true)
		{
			firstInit = false;
			LabelSet = label.text;
		}
		
		if (_prevValue != label.text && check == false)
		{
			// The label text must parse as an integer, or int.Parse throws.
			_newValue = int.Parse(label.text);
			
			if (_prevValue != string.Empty) _oldValue = float.Parse(_prevValue);
			else _oldValue = 0;
		}
		
		if (check == true)
		{
			_oldValue = float.Parse(label.text);
		}
		
		bool equal = _oldValue == _newValue ? true : false;
		
		int OPS = OnesPerSecond;

		if (_oldValue < _newValue || _oldValue > _newValue)
		{
			if (equal == false)
			{
				if (_oldValue < _newValue)
				{
					// The step speed is OnesPerSecond plus the remaining gap, per second. For
					// example, going from 0 to 100 at 30, a 0.02 s frame adds 2.6. The clamp below
					// stops it from overshooting.
					_oldValue += Time.deltaTime * (OPS + (_newValue - _oldValue));
					if (_oldValue > _newValue)
					{
						_oldValue = _newValue;
					}
				}
				if (_oldValue > _newValue)
				{
					_oldValue -= Time.deltaTime * (OPS + (_oldValue - _newValue));
					if (_oldValue < _newValue)
					{
						_oldValue = _newValue;
					}
				}
				LabelSet = ((int)_oldValue).ToString();
				check = true;
				
				if (fx != null)
				{
					if (!fx.isPlaying)
					{
						fx.Play();
					}
				}
			}
		}
		else
		{
			check = false;
			
			if (fx != null)
			{
				if (fx.isPlaying)
				{
					fx.Stop();
				}
			}
		}
	}
	
	/// <summary>
	/// Writing through this keeps _prevValue in step with the text, so the animation's own updates
	/// are not taken as new targets.
	/// </summary>
	private string LabelSet
	{
		set 
		{ 
			label.text = value;
			_prevValue = value;
		}
	}


	#endregion
}
