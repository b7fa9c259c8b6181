/*
 * Drives the HUD gold and lives counters. GameManager field-change events set target values, and
 * Update rolls the shown numbers toward those targets. While a value moves, its label grows as a
 * pulse and shrinks back afterwards, and an FX sprite is visible only while the label is enlarged.
 * State events zero everything when play starts, unless play is resuming from a pause. The
 * handlers attach in Awake and detach in OnDestroy.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.affecting.modifiers;

public class SessionInfoPanelController : Mediator
{
	private UILabel _goldLabel;
	private UILabel _livesLabel;
	
	private UISprite _goldFX;
	private UISprite _liveFX;
	
	private float _oldValueGold;
	private float _oldValueLive;
	
	private int _newValueGold;
	private int _newValueLive;
	
	private float _scaleFactorGold;
	private float _scaleFactorLive;
	
	private float _baseSizeGold;
	private float _baseSizeLive;
	
	private bool _resetsPause;

    private com.fenbenix.td.core.GameStates gs;

	// Use this for initialization
	public override void Awake()
	{
		base.Awake();
        
        
		_resetsPause = false;
		
		// Labels and FX sprites are found by child name under info.
		_goldLabel = ((UILabel)SearchForGameObject(info.transform, "PrimesLabel").GetComponent<UILabel>());
		_livesLabel = ((UILabel)SearchForGameObject(info.transform, "LivesLabel").GetComponent<UILabel>());
		
		_goldFX = ((UISprite)SearchForGameObject(info.transform, "PrimeFX").GetComponent<UISprite>());
		_liveFX = ((UISprite)SearchForGameObject(info.transform, "LiveFX").GetComponent<UISprite>());
		
		_oldValueLive = 0f;
		_oldValueGold = 0f;
		
		_newValueLive = 0;
		_newValueGold = 0;
		
		_scaleFactorGold = 1f;
		_scaleFactorLive = 1f;
		
		// The unpulsed scale is captured here and used as the base for later pulses.
		_baseSizeGold = _goldLabel.transform.localScale.x;
		_baseSizeLive = _livesLabel.transform.localScale.x;

		GameManager.Instance.onModFieldValueChanged += ModFieldValueHasChanged;
		GameManager.Instance.onStateChanged += UpdateState;
	}


	private void OnDestroy()
    {
        if (GameManager.Exists)
        {
            GameManager.Instance.onStateChanged -= UpdateState;
            GameManager.Instance.onModFieldValueChanged -= ModFieldValueHasChanged;
        }
    }

	/// <summary>
	/// Only stores target values. Update performs the visible change.
	/// </summary>
	private void ModFieldValueHasChanged(object sender, EventArgs e)
	{
		ModifierField field = ((ModifierFieldChangeEventArgs)e).field;
		if(null != field)
		{
			if(null != _goldLabel && field.modType == ModifierFieldTypes.Gold)
				_newValueGold = (int)field.modValue;
			if(null != _livesLabel && field.modType == ModifierFieldTypes.Lives)
				_newValueLive = (int)field.modValue;
		}
	}
	
	// Update is called once per frame
	public override void Update()
	{
		bool _changeValue = _oldValueLive != _newValueLive || _oldValueGold != _newValueGold;
		const int increment = 30;

		const float decrement = 1.5f;
		const float rollDownFactor = 2f;

		// This aggregates values updating and burst scaling
		if(_oldValueLive < _newValueLive || _oldValueLive > _newValueLive)
		{
			if(_changeValue)
			{
				if(_oldValueLive < _newValueLive)
				{
					// Lives move at a fixed 30 per second and are clamped so they never overshoot:
					// going from 0 to 20 takes about 0.67 s.
					_oldValueLive += Time.deltaTime * increment;
					if (_oldValueLive > _newValueLive)
					{
						_oldValueLive = _newValueLive;
					}
				}
				
				if(_oldValueLive > _newValueLive)
				{
					_oldValueLive -= Time.deltaTime * increment;
					if(_oldValueLive < _newValueLive)
						_oldValueLive = _newValueLive;
				}
				
				// The first changing frame jumps the pulse from 1 to 1.5. While counting, growth
				// of 2 per second against the 1.5 per second decay below gives a net rise of 0.5
				// per second.
				if(_scaleFactorLive == 1f)
					_scaleFactorLive = 1.5f;
				
				if(_scaleFactorLive < rollDownFactor)
					_scaleFactorLive += Time.deltaTime * rollDownFactor;
				
				LiveSet = ((int)_oldValueLive).ToString();
			}
		}

		if(_oldValueGold < _newValueGold || _oldValueGold > _newValueGold)
		{
			if(_changeValue)
			{
				if(_oldValueGold < _newValueGold) {
					// The gold speed is 30 plus the remaining gap per second, so large gaps close
					// fast and the speed eases near the target. A gap of 300 starts at 330 per
					// second.
					_oldValueGold += Time.deltaTime * (increment + (_newValueGold - _oldValueGold));
					if(_oldValueGold > _newValueGold)
						_oldValueGold = _newValueGold;
				}
				if(_oldValueGold > _newValueGold) {
					_oldValueGold -= Time.deltaTime * (increment + (_oldValueGold - _newValueGold));
					if(_oldValueGold < _newValueGold)
						_oldValueGold = _newValueGold;
				}
				
				if(_scaleFactorGold == 1f)
					_scaleFactorGold = 1.5f;
				
				if(_scaleFactorGold < rollDownFactor)
					_scaleFactorGold += Time.deltaTime * rollDownFactor;
				
				GoldSet = ((int)_oldValueGold).ToString();
			}
		}

		if(_scaleFactorGold > 1f)
		{
			// Once the value arrives, only this decay runs, at 1.5 per second, until the pulse
			// returns to 1. At that point the FX sprite is hidden below.
			_scaleFactorGold -= Time.deltaTime * decrement;
			if(_scaleFactorGold < 1f)
				_scaleFactorGold = 1f;

			GoldSizeSet = _baseSizeGold * _scaleFactorGold;
			if(!_goldFX.enabled)
				_goldFX.enabled = true;
		}

		if(_scaleFactorLive > 1f)
		{
			_scaleFactorLive -= Time.deltaTime * decrement;
			if(_scaleFactorLive < 1f)
				_scaleFactorLive = 1f;
			
			LiveSizeSet = _baseSizeLive * _scaleFactorLive;
			if(!_liveFX.enabled)
				_liveFX.enabled = true;
		}
		
		if(_scaleFactorGold == 1f && _goldFX.enabled)
			_goldFX.enabled = false;
		
		if(_scaleFactorLive == 1f && _liveFX.enabled)
			_liveFX.enabled = false;
	}
	
	private void UpdateState(object newState, EventArgs e)
	{
		if((int)newState == (int)GameStates.Pause)
			_resetsPause = true;

		if ((int)newState == (int)GameStates.Play ||
		    (int)newState == (int)GameStates.Start)
		{
			// Entering play without a preceding pause resets both counters and pulses to zero;
			// they count up to the session's gold and lives.
			if(!_resetsPause)
			{
				_oldValueLive = 0f;
				_oldValueGold = 0f;
				
				_scaleFactorGold = 1f;
				_scaleFactorLive = 1f;
				GoldSet = "0";
				LiveSet = "0";
			} else
			{
				_resetsPause = false;
			}
		}
	}

	/// <summary>
	/// Datavalue for gold to be set
	/// </summary>
	private string GoldSet
	{
		set {
			_goldLabel.text = value;
			_goldLabel.MarkAsChanged();
		}
	}
	
	/// <summary>
	/// Datavalue for live to be set
	/// </summary>
	private string LiveSet
	{
		set {
			_livesLabel.text = value;
		}
	}
	
	/// <summary>
	/// Datavalue for gold font size to be set
	/// </summary>
	private float GoldSizeSet
	{
		set {
			// The Vector2 becomes a Vector3 with z set to 0.
			_goldLabel.transform.localScale = new Vector2(value, value);
		}
	}
	
	/// <summary>
	/// Datavalue for live font size to be set
	/// </summary>
	private float LiveSizeSet
	{
		set {
			_livesLabel.transform.localScale = new Vector2(value, value);
		}
	}
}
