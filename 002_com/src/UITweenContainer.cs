/*
 * Plays a configurable group of tweens (position, scale, rotation, colour and alpha) on target
 * objects as one timed sequence. Refresh runs from Awake. It gathers the inspector arrays into one
 * working list and computes the total Duration and the largest delay. Play snaps targets to their
 * start values, resets the shared timer and sets the playing flag. Update then starts each tween
 * once its delay has passed, restarts it for repeats, and calls StopTweens once the timer exceeds
 * Duration and no tweener is still enabled. StopTweens drops the tweener references, prunes
 * removeOnFinish entries and raises AllTweensFinished; Refresh must have run before Play, since
 * Play and Update walk the list it builds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UITweenContainer : IgnoreTimeScale
{
	/// <summary>
	/// Selects which transform property a TargetTweenVector3 drives, and therefore which tweener
	/// component StartTween reuses or adds.
	/// </summary>
	public enum TweenVector3Types{
		Position,
		Scale,
		Rotation,
	}
	
	public TargetTweenVector3[] vector3Tweens;
	public TargetTweenColor[] colorTweens;
	public TargetTweenColorAlfa[] alfaTweens;

	public AutoTweener autoTweener;
	
	public bool playOnAwake;
	public bool lockUI;
	
	/// <summary>
	/// Working list built by Refresh from the three arrays, skipping entries with no target;
	/// StopTweens also removes removeOnFinish entries from it, so they stay out until the next
	/// Refresh.
	/// </summary>
	private List<TargetTween> _tweensList;
	private bool _playing;
	/// <summary>
	/// -1 is a sentinel meaning the run has not had its first Update yet; Update turns it into 0
	/// and then adds the per-frame delta, and Play and StopTweens set it back to -1.
	/// </summary>
	private float _tweenTimer = -1;
	/// <summary>
	/// Largest delay among the listed tweens; Update uses it to mirror start times when playing
	/// forward.
	/// </summary>
	private float _maxDelay;
	
	/// <summary>
	/// Direction of the current run, set by Play. When true, each tweener goes from the entry's to
	/// value towards its from value.
	/// </summary>
	public bool Forward{ get; private set;}
	/// <summary>
	/// Length of the run in seconds: the longest |duration * repeatCount| + delay among tweens not
	/// marked removeOnFinish. Once the timer passes it, Update starts checking for completion.
	/// </summary>
	public float Duration{ get; private set;}
	public bool Playing{ get{return _playing;} }
	
	/// <summary>
	/// Raised by every StopTweens call, including the one Play makes when restarting a run that is
	/// still playing.
	/// </summary>
	public event EventHandler AllTweensFinished;
	
	/// <summary>
	/// Settings shared by every tween kind. A negative repeatCount plays |repeatCount| times,
	/// alternating direction on each even repetition. Tweener holds the component currently driving
	/// the target and is cleared by StopTweens.
	/// </summary>
	[Serializable]
	public class TargetTween
	{
		public UITweener.Method method = UITweener.Method.Linear;
		public float delay = 0.0f;
		public AudioClip audioClip;
		public GameObject target;
		public float duration;
		public int repeatCount = 1;
		/// <summary>
		/// Number of plays started in the current run; Update compares it with |repeatCount| to
		/// decide on a restart, and StopTweens sets it to repeatCount.
		/// </summary>
		[HideInInspector]
		public int repeatCounter = 0;
		public bool resetOnPlay = false;
		public bool removeOnFinish = false;
		public float soundVolume = 1.0f;
		public UITweener Tweener{ get; set;}
		public bool Instantly{ get{ return duration == 0.0f;} }
	}

	[Serializable]
	public class TargetTweenVector3 : TargetTween
	{
		public TweenVector3Types type;
		public Vector3 from;
		public Vector3 to;
		/// <summary>
		/// Only used for Position: picks TweenPositionDiscretely instead of TweenPosition.
		/// </summary>
		public bool discretly;
	}
	
	[Serializable]
	public class TargetTweenColor : TargetTween
	{
		public Color from;
		public Color to;
	}
	
	/// <summary>
	/// Alpha tween whose from and to are ints that Refresh clamps to the range 0 to 100;
	/// includeChildren is passed through to the TweenColorAlfa component.
	/// </summary>
	[Serializable]
	public class TargetTweenColorAlfa : TargetTween
	{
		public bool includeChildren;
		public int from = 100;
		public int to = 0;
	}
	
	void Awake()
	{
		Refresh();
	}
	/// <summary>
	/// Rebuilds the working list and timing figures from the inspector arrays, so it must be called
	/// again after changing them. Example: duration 0.5, repeatCount -3, delay 0.2 gives |0.5 * -3|
	/// + 0.2 = 1.7 seconds. The three loops differ only in that the alpha loop clamps its values.
	/// </summary>
	public void Refresh(){
		Duration = 0.0f;
		float duration = 0.0f;
		_maxDelay = 0.0f;
		
		_tweensList = new List<TargetTween>();
		
		if(vector3Tweens != null && vector3Tweens.Length > 0){
			foreach (TargetTweenVector3 tw in vector3Tweens) {
				if(tw.target == null)
					continue;
				
				// A zero repeat count is written back into the entry as 1 so the tween still plays
				// once.
				if(tw.repeatCount == 0)
					tw.repeatCount = 1;
					
				duration = Math.Abs(tw.duration * tw.repeatCount) + tw.delay;
				// removeOnFinish tweens are left out here so they do not lengthen the run.
				if(duration > Duration && !tw.removeOnFinish)
					Duration = duration;
				
				if(_maxDelay < tw.delay)
					_maxDelay = tw.delay;
				
				_tweensList.Add(tw);
			}
		}
		
		if(colorTweens != null && colorTweens.Length > 0){
			foreach (TargetTweenColor tw in colorTweens) {
				if(tw.target == null)
					continue;
				
				if(tw.repeatCount == 0)
					tw.repeatCount = 1;
					
				duration = Math.Abs(tw.duration * tw.repeatCount) + tw.delay;
				if(duration > Duration && !tw.removeOnFinish)
					Duration = duration;
				
				if(_maxDelay < tw.delay)
					_maxDelay = tw.delay;
				
				_tweensList.Add(tw);
			}
		}
		
		if(alfaTweens != null && alfaTweens.Length > 0){
			foreach (TargetTweenColorAlfa tw in alfaTweens) {
				if(tw.target == null)
					continue;
				
				if(tw.repeatCount == 0)
					tw.repeatCount = 1;
					
				duration = Math.Abs(tw.duration * tw.repeatCount) + tw.delay;
				if(duration > Duration && !tw.removeOnFinish)
					Duration = duration;
				
				if(_maxDelay < tw.delay)
					_maxDelay = tw.delay;
				
				if(tw.from > 100)
					tw.from = 100;
				else if(tw.from < 0)
					tw.from = 0;
				
				if(tw.to > 100)
					tw.to = 100;
				else if(tw.to < 0)
					tw.to = 0;
				
				_tweensList.Add(tw);
			}
		}
	}
	void Start()
	{
		if(playOnAwake)
			Play(false);
	}
	void Update()
	{
		if(_playing){
			// First frame of a run: the delta is read but discarded, so the timer starts at
			// exactly zero.
			if(_tweenTimer == -1){
				_tweenTimer = 0.0f;
				UpdateRealTimeDelta();
			}
			else{
				_tweenTimer += UpdateRealTimeDelta();
			}
			
			// An empty list, or a linked autoTweener that is no longer playing, ends the run at
			// once.
			if(_tweensList.Count == 0 || (null != autoTweener && !autoTweener.IsPlaying)){
				StopTweens();
				return;
			}
			
			foreach (TargetTween tw in _tweensList) {
				if(tw.target != null){
					if(tw.Tweener == null){
						// Start times are mirrored by direction. With _maxDelay 0.5 and a delay of
						// 0.2, a backward run starts this tween at 0.2 s and a forward run at 0.5
						// - 0.2 = 0.3 s, so the sequence plays in reverse order.
						if((!Forward && tw.delay <= _tweenTimer) || (Forward && _maxDelay - tw.delay <= _tweenTimer)){
							tw.repeatCounter = 1;
							StartTween(tw, Forward);
						}
					}
					else if(!tw.Tweener.enabled && tw.repeatCounter < Mathf.Abs(tw.repeatCount)){
						tw.repeatCounter++;
						
						// Negative counts ping-pong: with repeatCount -3, plays 1, 2 and 3 run
						// Forward, reversed, then Forward.
						if(tw.repeatCount < 0 && tw.repeatCounter % 2 == 0){
							StartTween(tw, !Forward);
						}
						else{
							StartTween(tw, Forward);
						}
					}
				}
			}
			
			// Finishing needs both the timer past Duration and every tweener disabled, so a
			// removeOnFinish tween that runs longer still holds the run open.
			if(_tweenTimer > Duration){
				
				bool isTweenFinished = true;
				
				foreach (TargetTween tw in _tweensList) {
					
					if(tw.target != null && tw.Tweener != null &&(tw.Tweener.enabled)){
						isTweenFinished = false;
						break;
					}
				}
				
				if(isTweenFinished){
					StopTweens();
				}
			}
		}
	}
	
	/// <summary>
	/// Configures and enables the tweener for one entry. It reuses the entry's current tweener when
	/// that sits on the same target; otherwise it looks for an existing component of the type and
	/// only adds one when none is found. Reused components are Reset first, and with forward true
	/// the tweener runs from the entry's to value to its from value.
	/// </summary>
	private void StartTween(TargetTween tw, bool forward){
		
		if(tw.target != null){
			
			if(tw is TargetTweenColorAlfa){
				TargetTweenColorAlfa tweenData = tw as TargetTweenColorAlfa;
				TweenColorAlfa tweenAlfa;
				
				if(tweenData.Tweener != null && tweenData.Tweener.gameObject == tweenData.target){
					tweenAlfa = tweenData.Tweener as TweenColorAlfa;
				}
				else{
					tweenAlfa = tweenData.target.GetComponent<TweenColorAlfa>();
				}
				
				if(tweenAlfa == null){
					tweenAlfa = tweenData.target.AddComponent<TweenColorAlfa>();
				}
				else{
					tweenAlfa.Reset();
				}
				
				tweenAlfa.includeChildren = tweenData.includeChildren;
				tweenAlfa.method = tweenData.method;
				tweenAlfa.from = forward ? tweenData.to : tweenData.from;
				tweenAlfa.to = forward ? tweenData.from : tweenData.to;
				
				tw.Tweener = tweenAlfa;
			}
			else if(tw is TargetTweenColor){
				TargetTweenColor tweenData = tw as TargetTweenColor;
				TweenColor tweenColor;
				
				if(tweenData.Tweener != null && tweenData.Tweener.gameObject == tweenData.target){
					tweenColor = tweenData.Tweener as TweenColor;
				}
				else{
					tweenColor = tweenData.target.GetComponent<TweenColor>();
				}
				
				if(tweenColor == null){
					tweenColor = tweenData.target.AddComponent<TweenColor>();
				}
				else{
					tweenColor.Reset();
				}
				
				tweenColor.method = tweenData.method;
				tweenColor.from = forward ? tweenData.to : tweenData.from;
				tweenColor.to = forward ? tweenData.from : tweenData.to;
				
				tw.Tweener = tweenColor;
			}
			else{
				TargetTweenVector3 targetTween = tw as TargetTweenVector3;
				
				// Only vector tweens play their audio clip; colour and alpha entries ignore
				// audioClip.
				NGUITools.PlaySound(targetTween.audioClip, targetTween.soundVolume);
				
				switch(targetTween.type){
				case TweenVector3Types.Position:
					TweenPosition tweenPos;
					
					if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
						tweenPos = targetTween.Tweener as TweenPosition;
					}
					else{
						if(targetTween.discretly)
							tweenPos = targetTween.target.GetComponent<TweenPositionDiscretely>();
						else
							tweenPos = targetTween.target.GetComponent<TweenPosition>();
					}
					
					if(tweenPos == null){
						if(targetTween.discretly)
							tweenPos = targetTween.target.AddComponent<TweenPositionDiscretely>();
						else
							tweenPos = targetTween.target.AddComponent<TweenPosition>();
					}
					else{
						tweenPos.Reset();
					}
					
					tweenPos.method = targetTween.method;
					tweenPos.style = UITweener.Style.Once;
					tweenPos.from = forward ? targetTween.to : targetTween.from;
					tweenPos.to = forward ? targetTween.from : targetTween.to;
					
					// resetOnPlay snaps the transform to the start value before the tween begins.
					if(tw.resetOnPlay)
						tw.target.transform.localPosition = tweenPos.from;
					
					tw.Tweener = tweenPos;
					break;
				case TweenVector3Types.Scale:
					
					TweenScale tweenScale;
					
					if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
						tweenScale = targetTween.Tweener as TweenScale;
					}
					else{
						tweenScale = targetTween.target.GetComponent<TweenScale>();
					}
					
					if(tweenScale == null){
						tweenScale = targetTween.target.AddComponent<TweenScale>();
					}
					else{
						tweenScale.Reset();
					}
					tweenScale.method = targetTween.method;
					tweenScale.from = forward ? targetTween.to : targetTween.from;
					tweenScale.to = forward ? targetTween.from : targetTween.to;
					
					if(tw.resetOnPlay)
						tw.target.transform.localScale = tweenScale.from;
					
					tw.Tweener = tweenScale;
					break;
				case TweenVector3Types.Rotation:
									
					TweenRotation tweenRotation;
					
					if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
						tweenRotation = targetTween.Tweener as TweenRotation;
					}
					else{
						tweenRotation = targetTween.target.GetComponent<TweenRotation>();
					}
					
					if(tweenRotation == null){
						tweenRotation = targetTween.target.AddComponent<TweenRotation>();
					}
					else{
						tweenRotation.Reset();
					}
					
					tweenRotation.method = targetTween.method;
					tweenRotation.from = forward ? targetTween.to : targetTween.from;
					tweenRotation.to = forward ? targetTween.from : targetTween.to;
					
					if(tw.resetOnPlay)
						tw.target.transform.localRotation = Quaternion.Euler(tweenRotation.from);
					
					tw.Tweener = tweenRotation;
					break;
				}
			}
			
			// Shared finish for all kinds: each play is a single run of tw.duration seconds, and
			// enabling the component starts it.
			tw.Tweener.style = UITweener.Style.Once;
			tw.Tweener.duration = tw.duration;
			tw.Tweener.enabled = true;
		}
	}
	
	/// <summary>
	/// Starts a run in the given direction. Targets marked resetOnPlay are first snapped to their
	/// start value, but only when a matching tweener component already exists on them. A run still
	/// in progress is stopped first, which raises AllTweensFinished.
	/// </summary>
	public void Play(bool forward){
		// reset targets
		foreach (TargetTween tw in _tweensList) {
			
			if(tw.resetOnPlay){
				
				_tweenTimer = -1.0f;
				
				
				if(tw is TargetTweenColorAlfa){
					TargetTweenColorAlfa targetTween = tw as TargetTweenColorAlfa;
					TweenColorAlfa tweenAlfa;
					
					if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
						tweenAlfa = targetTween.Tweener as TweenColorAlfa;
					}
					else{
						tweenAlfa = targetTween.target.GetComponent<TweenColorAlfa>();
					}
					
					if(tweenAlfa != null){
						// Forward starts from the to value, matching the direction StartTween
						// uses.
						tweenAlfa.alfa = ((forward) ? targetTween.to : targetTween.from);
					}
				}
				
				if(tw is TargetTweenColor){
					TargetTweenColor targetTween = tw as TargetTweenColor;
					TweenColor tweenColor;
					
					if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
						tweenColor = targetTween.Tweener as TweenColor;
					}
					else{
						tweenColor = targetTween.target.GetComponent<TweenColor>();
					}
					
					if(tweenColor != null){
						tweenColor.color = ((forward) ? targetTween.to : targetTween.from);
					}
				}
				else if(tw is TargetTweenVector3){
					TargetTweenVector3 targetTween = tw as TargetTweenVector3;
					switch(targetTween.type){
					case TweenVector3Types.Position:
						TweenPosition tweenPos;
						
						if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
							tweenPos = targetTween.Tweener as TweenPosition;
						}
						else{
							tweenPos = targetTween.target.GetComponent<TweenPosition>();
						}
						
						if(tweenPos != null){
							tw.target.transform.localPosition = ((forward) ? targetTween.to : targetTween.from);
						}	
						break;
					case TweenVector3Types.Scale:
						TweenScale tweenScale;
					
						if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
							tweenScale = targetTween.Tweener as TweenScale;
						}
						else{
							tweenScale = targetTween.target.GetComponent<TweenScale>();
						}
						
						if(tweenScale != null){
							tw.target.transform.localScale = ((forward) ? targetTween.to : targetTween.from);
						}
						break;
					case TweenVector3Types.Rotation:
						
						TweenRotation tweenRotation;
					
						if(targetTween.Tweener != null && targetTween.Tweener.gameObject == targetTween.target){
							tweenRotation = targetTween.Tweener as TweenRotation;
						}
						else{
							tweenRotation = targetTween.target.GetComponent<TweenRotation>();
						}
						
						if(tweenRotation != null){
							tw.target.transform.localRotation = ((forward) ? Quaternion.Euler(targetTween.to) : Quaternion.Euler(targetTween.from));
						}	
						break;
					}
				}
			}
		}
		
		if(_playing)
			StopTweens();
	
		if(lockUI)
			GUIUtils.LockUICamera(true);
		
		Forward = forward;
		_tweenTimer = -1.0f;
		_playing = true;
		
		if (null != autoTweener)
		{
			// The linked autoTweener gets the opposite direction flag; Update ends this run as
			// soon as it stops playing.
			autoTweener.Play(!forward);
		}

		// Runs one Update immediately, so tweens whose delay is already reached start in the same
		// frame as the call.
		if(enabled && gameObject.active)
			Update();
	}
	
	/// <summary>
	/// Ends the run without disabling the tweener components; it only drops the references.
	/// repeatCounter is set to repeatCount, and removeOnFinish entries leave the list with i
	/// stepped back so the following entry is not skipped.
	/// </summary>
	public void StopTweens()
	{
		_tweenTimer = -1.0f;
		_playing = false;
		
		for(int i = 0; i < _tweensList.Count; i++){
			if(_tweensList[i].Tweener != null){
				_tweensList[i].Tweener = null;
				_tweensList[i].repeatCounter = _tweensList[i].repeatCount;
			}
			
			if(_tweensList[i].removeOnFinish){
				_tweensList.Remove(_tweensList[i]);
				i--;
			}
		}
		
		// Releases the UI camera lock taken by Play.
		if(lockUI)
			GUIUtils.LockUICamera(false);
		
		if (AllTweensFinished != null)
			AllTweensFinished(this, EventArgs.Empty);
	}
	
	void OnDestroy()
	{
		// Releases the lock as well when the object is destroyed mid-run.
		if(lockUI)
			GUIUtils.LockUICamera(false);
	}
}
