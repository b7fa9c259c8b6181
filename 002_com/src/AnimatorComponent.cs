/*
 * Drives legacy Unity Animation clips for a game entity by wrapping each Animation component in a
 * MeshAnimation kept in a set, and finds clips by name across them. A play request records which
 * MeshAnimation to watch, and Update reports completion to it through AnimationDone once its
 * Animation stops. Update also counts down delayed plays. Game state changes pause, stop or resume
 * the running clip, keeping its name and time so it can restart at that point. An optional random
 * mode chains clips by rolling against configured percentages each time one finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.render;
using Random = UnityEngine.Random;


public class AnimatorComponent : GameEntityComponent
{
	#region fields
	/// <summary>
	/// Seconds to wait before playing _delayedAnimationName. Any negative value means no delayed
	/// play is pending; PlayAnimation, StopAnimations and the Update countdown set it back to -1.
	/// </summary>
	protected float _delayedAnimationTime = -1;
	public float runSpeed;
	public float walkSpeed;
	public float switchProportion;
	public float maxSpeedRange;
	public bool resumeNotRandom;
	[HideInInspector]
	public bool randomize;
	[HideInInspector]
	public RandomAnimationObject[] animationProbabilities;
	
	protected bool _waitAnimationDone;
	protected MeshAnimation	_waitAnimation;
	
	protected string _delayedAnimationName;
	protected float	_delayedAnimationTimer;
	
	private HashSet<MeshAnimation> _animations;
	private string _animationName;
	
	private string _pausedAnimation;
	private float _pausedAnimationTime;
	
	private float _etalonSpeed;
	#endregion
	
	public AnimatorComponent()
	{
		_animations = new HashSet<MeshAnimation>();
	}
	
	public string PausedAnimation
	{
		get { return _pausedAnimation; }
		set { _pausedAnimation = value; }
	}

	public override void Awake()
	{
		base.Awake();

		// Without a GameEntity on the same object the component is treated as standalone and runs
		// onAdd at once, collecting only the Animation components on its own object.
		if (null == info.gameObject.GetComponent<GameEntity>())
		{
			stayAlone = true;
		}
		
		if (stayAlone) onAdd();
	}

	void OnDestroy()
	{
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;		
		}
	}
	
	public override void Start()
	{
		base.Start();		
		if (randomize) OnRandomAnimationFinished();
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged += GameStateHasChanged;		
		}
	}
	
	protected override void onAdd()
	{
		base.onAdd();
		
		// A standalone component searches only its own object; otherwise the owner's whole
		// hierarchy is searched, and if that finds nothing the owner's own object is tried.
		Animation[] animations = stayAlone ? info.gameObject.GetComponents<Animation>() : Owner.info.gameObject.GetComponentsInChildren<Animation>();
		if (animations.Length > 0)
		{
			AddAnimations(animations);
		}
		else
		{
			animations = Owner.info.gameObject.GetComponents<Animation>();
			if (animations.Length > 0)
				AddAnimations(animations);
		}
	}
	
	protected override void onReset()
	{
		base.onReset();

		// на случай если в процессе воспроизведения анимации удаление или изменение сущности происходит
		// отключаем анимацию, чтобы не дергался контроллер
		_pausedAnimation = null;
		_pausedAnimationTime = 0;
	}

	/// <summary>
	/// Ignored while the owner's object is inactive. LEAVED and DEFAULT pause the running clip
	/// unless it is Spawn or Death or updateOnPauseState is set. DIED stops everything except a
	/// running Death or Despawn clip. Play resumes whatever was paused.
	/// </summary>
	private void GameStateHasChanged(object state, EventArgs e)
	{
		if(!Owner.info.gameObject.active)
		{
			return;
		}
		
		if ((GameStates)state == GameStates.LEAVED || (GameStates)state == GameStates.DEFAULT)
		{
			if (currentPlaying != null && !string.IsNullOrEmpty(currentPlaying.playingAnimationName)
				&& currentPlaying.playingAnimationName != AnimationNames.Spawn
				&& currentPlaying.playingAnimationName != AnimationNames.Death
				&& !updateOnPauseState)
			{
				PauseAnimation();
			}
		}

		else if ((GameStates)state == GameStates.DIED)
		{			
			if (currentPlaying != null && !string.IsNullOrEmpty(currentPlaying.playingAnimationName)
				&& currentPlaying.playingAnimationName != AnimationNames.Death
				&& currentPlaying.playingAnimationName != AnimationNames.Despawn)
			{
				StopAnimations();				
			}
		}
				
		else if ((GameStates)state == GameStates.Play)
		{
			if (_pausedAnimation != null)
			{
				ResumeAnimation();
			}
		}
	}	
	
	/// <summary>
	/// Saves the clip name and current time from the first playing MeshAnimation, then stops all
	/// its clips and cancels any delayed play; ResumeAnimation later consumes the saved pair.
	/// </summary>
	public void PauseAnimation()
	{
		if (currentPlaying == null)
			return;

		_pausedAnimation = currentPlaying.playingAnimationName;
		_pausedAnimationTime = ((AnimationState)currentPlaying.animationStates[_pausedAnimation]).time;
		StopAnimations();
	}
	
	// сойдет для MonoBehaviour только
	public void AddAnimations(Animation[] animations)
	{
		foreach (Animation animation in animations)
		{
			AddAnimation(animation);
		}
	}
	
	/// <summary>
	/// Animation components with no clips are skipped. A MeshAnimation the set already holds, by
	/// its own equality, is logged and not added again.
	/// </summary>
	public void AddAnimation(Animation animation)
	{
		if (animation.GetClipCount() > 0)
		{
			var meshAnimation = new MeshAnimation(animation);
			if ( !_animations.Contains(meshAnimation) )
			{
				_animations.Add(meshAnimation);
			}
			else
			{
				Logger.LogWarning("WARNING: Animation  " + animation + " is already in the list");
			}
		}
	}
	
    public void PlayAnimation(string name)
    {
		// Starting a clip directly cancels any pending delayed play. Nothing happens on an
		// inactive object or when no MeshAnimation has a state with this name. The three fields
		// set below let Update detect when the clip stops.
		_delayedAnimationTime = -1;		
		if (info.gameObject.active)
		{
			var _animation = this[name];
			if (_animation != null)
			{
				_animationName = name;				
				_waitAnimationDone = true;
				_waitAnimation = _animation;
				
				_animation.Play(name);
			}			
		}		
    }
	
	public void PlayAnimationWithOffset(string name, float offset)
	{
		var _animation = this[name];
		if (_animation != null) 
			_animation.animation[name].time = offset;
		PlayAnimation(name);
	}
	
	/// <summary>
	/// Only records the request. Update adds Time.deltaTime to the timer and plays once it reaches
	/// delay; for example, 0.5 at 60 fps fires on about the 30th frame. A later request replaces an
	/// earlier one.
	/// </summary>
	public void PlayAnimationWithDelay(string name, float delay)
	{
		_delayedAnimationName = name;
		_delayedAnimationTime = delay;
		_delayedAnimationTimer = 0.0f;
	}
	
	public IEnumerator DelayCoroutine(string name, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlayAnimation(name);
	}
	
    public void StopAnimation(string name)
    {
		var _animation = this[name];
		if (_animation != null) 
			_animation.Stop(name);
     }
	
	public void StopAnimations()
	{
		if (currentPlaying != null)
			currentPlaying.StopAll();
		_delayedAnimationTime = -1;
	}
	
	/// <summary>
	/// A paused clip is not resumed on an inactive owner unless it is Death or Despawn, nor on a
	/// BaseEnemyEntity that is no longer alive; in those cases the saved name and time stay. When
	/// resumeNotRandom is true, the clip restarts at a random offset in [0, 1) seconds instead of
	/// the saved time.
	/// </summary>
	public void ResumeAnimation()
	{
		// защита от вызова анимации мертвым экземпляром
		if (Owner != null && !Owner.isActive && _pausedAnimation != AnimationNames.Death && _pausedAnimation != AnimationNames.Despawn)
			return;
		
		if (Owner is BaseEnemyEntity && !((BaseEnemyEntity)Owner).isAlive)
			return;
		
		if (_pausedAnimation != null)
		{			
			if (!resumeNotRandom)
				PlayAnimationWithOffset(_pausedAnimation, _pausedAnimationTime);
			else
				PlayAnimationWithOffset(_pausedAnimation, (float)new System.Random().NextDouble());
			
			_pausedAnimationTime = 0;
			_pausedAnimation = null;
		}
	}
	
	/// <summary>
	/// When a clip is running and the object is active, a different clip is cross-faded in and
	/// watched for completion, while the same clip is stopped and restarted from the beginning.
	/// Otherwise it falls back to PlayAnimation, which still does nothing on an inactive object.
	/// </summary>
	public void CrossFadeAnimation(string animationName)
	{
		if ( null != currentPlaying
			&& info.gameObject.active)
		{
			var _animation = this[animationName];
			if (_animation != null)
			{
				if (currentPlaying.playingAnimationName != animationName)
				{
					_animation.CrossFade(animationName);
					_animationName = animationName;				
					_waitAnimationDone = true;
					_waitAnimation = _animation;
				}
				else
				{
					_delayedAnimationTime = -1;
					StopAnimations();
					PlayAnimation(animationName);
				}
			}  
		}
		else
		{
			PlayAnimation(animationName);
		}		
	}
	
	public bool HasAnimation(string animationName)
	{
		if(GetAnimation(animationName) != null)
		{
			return true;
		}
		return false;
	}
	
	public MeshAnimation GetAnimation(string name)
	{
		foreach (var _animation in _animations)
		{
			if (_animation.animationStates.ContainsKey(name))
				return _animation;
		}
		return null;
	}
	
	public void RemoveAnimation(string animationName)
	{
		MeshAnimation anim = null;
		foreach (var _animation in _animations)
		{
			if (_animation.animationStates.ContainsKey(animationName))
				anim = _animation;
		}
		if (anim != null)
			_animations.Remove(anim);
	}
	
	public void SetAnimationSpeed(string animationName, float speed)
	{
		var _animation = this[animationName];
		if (_animation != null) 
			_animation.SetSpeed(animationName, speed);
	}
	
	/// <summary>
	/// The delayed-play countdown runs every frame, but base.Update and the completion check run
	/// only while a started clip is being watched; the flag is cleared before AnimationDone so
	/// completion is reported once.
	/// </summary>
	public override void Update()
	{
		if (_delayedAnimationTime >= 0)
		{
			_delayedAnimationTimer += Time.deltaTime;
			if (_delayedAnimationTimer >= _delayedAnimationTime)
			{
				_delayedAnimationTime = -1;
				PlayAnimation(_delayedAnimationName);
			}
		}
		
		if (!_waitAnimationDone || _waitAnimation == null)
			return;

		base.Update();
		
		if ( _waitAnimation.animation.isPlaying ) return;
		
		_waitAnimationDone = false;
		_waitAnimation.AnimationDone(_animationName);
	}
	
    public IEnumerator WhilePlaying(MeshAnimation meshAnimation)
    {
        do
        {
            yield return null;
        } while (meshAnimation.animation.isPlaying);
		
        meshAnimation.AnimationDone(_animationName);
    }
	
   	/// <summary>
   	/// Picks Walk or Run and sets that clip's playback speed. With walkSpeed 2, runSpeed 6,
   	/// switchProportion 0.5 and maxSpeedRange 0.2, switchSpeed is 4 and both ranges are 4. Speed 5
   	/// gives Run at 5/4 = 1.25, clamped to 1.2. Speed 3 gives Walk at 3/walkSpeed = 1.5, clamped to
   	/// 1.2. Speed 0 returns Stun and a negative speed returns Fall, and neither sets a playback
   	/// speed.
   	/// </summary>
   	public AnimationStates GetStateFromSpeed(float currentSpeed)
	{
		var currentState = AnimationStates.Walk;
		var switchSpeed = walkSpeed + (runSpeed - walkSpeed)*switchProportion;
		var animSpeed = 1.0f;
		var runSpeedRange = (runSpeed - switchSpeed) * 2;
		var walkSpeedRange = (switchSpeed - walkSpeed) * 2;
		
		if (currentSpeed > switchSpeed)
		{
			currentState = AnimationStates.Run;
			if (runSpeedRange != 0)
				animSpeed = Mathf.Clamp((float)currentSpeed/runSpeedRange, (1f-maxSpeedRange), (1f+maxSpeedRange));
		}
		else
		{
			currentState = AnimationStates.Walk;
			if (walkSpeedRange != 0)
				animSpeed = Mathf.Clamp((float)currentSpeed/walkSpeed, (1f-maxSpeedRange), (1f+maxSpeedRange));
		}
		
		if (currentSpeed == 0)
			 currentState = AnimationStates.Stun;
		else if (currentSpeed < 0)
				currentState = AnimationStates.Fall;
		else SetAnimationSpeed(GetAnimationFromState(currentState), animSpeed);
		
		return currentState;
	}
	
	public string GetAnimationFromState(AnimationStates currentState)
	{
		string currentAnimation = AnimationNames.None;
		switch(currentState)
		{
			case AnimationStates.Run:
				currentAnimation = AnimationNames.Run;
				break;
			case AnimationStates.Walk:
				currentAnimation = AnimationNames.Walk;
				break;
			case AnimationStates.Stun:
				currentAnimation = AnimationNames.Stun;
				break;
			case AnimationStates.Fall:
				currentAnimation = AnimationNames.Fall;
				break;
			case AnimationStates.Idle:
				currentAnimation = AnimationNames.Idle;
				break;
			case AnimationStates.Death:
				currentAnimation = AnimationNames.Death;
				break;
		}
		return currentAnimation;
	}
	
	#region Properties
	
	/// <summary>
	/// First MeshAnimation in the set reporting isPlaying, or null; with several playing at once,
	/// which one is returned depends on set iteration order.
	/// </summary>
	public MeshAnimation currentPlaying
	{
		get
		{
			foreach (MeshAnimation _animation in _animations)
			{
				if (_animation != null && _animation.isPlaying)
				{
					return _animation;
				}
			}
			return null;
		}
	}	
	
	public int animationsCount
	{
		get { return _animations.Count; }
	}

	public bool isPlaying
	{
		get
		{
			if (_delayedAnimationTime >= 0)
				return true;
			
			return (null != currentPlaying);
		}
	}	
	
	public MeshAnimation this[string name]
	{
		get { return GetAnimation(name); }
	}
	
	#endregion
		
	private RandomAnimationObject GetRandomAnimationobject(string animName)
	{
		if (animationProbabilities != null) 
		{
			foreach (var randObj in animationProbabilities)
			{
				if (randObj.animName == animName) 
				{
					return randObj;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Clears every finish handler on all wrapped animations, rolls a number in [0, 1) and keeps
	/// entries whose percent exceeds the roll times 100. With percents 30 and 80, a roll of 0.5
	/// keeps only the 80 entry. A roll of 0.9 keeps none, so all entries are sorted and the last
	/// one is used. The pick plays only if a MeshAnimation has it and its percent is above 0, with
	/// this method registered as its finish handler, so each finished clip chooses the next.
	/// </summary>
	private void OnRandomAnimationFinished()
	{
		if (!randomize) 
			return;
		
		foreach(var _animation in _animations)
		{
			_animation.onAnimationDidFinish.Clear();
		}
		
		if (animationProbabilities != null) 
		{
			var prng = new System.Random();
			var dice = (float)prng.NextDouble();
			var randomAnimation = string.Empty;
			
			var properAnims = new List<RandomAnimationObject>();
			foreach (var p in animationProbabilities)
			{
				if (dice < p.percent * 0.01f)
				{
					properAnims.Add(p);
				}
			}
			if (properAnims.Count > 0) 
			{
				properAnims.Sort();
				randomAnimation = properAnims[0].animName;
			}
			else
			{
				properAnims = new List<RandomAnimationObject>(animationProbabilities);
				properAnims.Sort();
				randomAnimation = properAnims[properAnims.Count - 1].animName;
			}
						
			if (!string.IsNullOrEmpty(randomAnimation))
			{
				var meshAmimation = GetAnimation(randomAnimation);
				var randomAnimObj = GetRandomAnimationobject(randomAnimation);
				if (meshAmimation != null && randomAnimObj != null && randomAnimObj.percent > 0) 
				{
					meshAmimation.onAnimationDidFinish.Add(randomAnimation, OnRandomAnimationFinished);
					PlayAnimation(randomAnimation);
				}
			}
		}
	}
}
