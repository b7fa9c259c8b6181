using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.td.utils.render
{
	/// <summary>
	/// A legacy Animation with its clips by name, the clip it plays, and callbacks run when a
	/// clip has finished (the owner calls AnimationDone). Two MeshAnimations over the same
	/// Animation are equal.
	/// </summary>
	public class MeshAnimation
	{
		public delegate void OnAnimationDidFinishDelegate();

		private readonly Animation _animation;
		private readonly Dictionary<string, AnimationState> _animationStates = new Dictionary<string, AnimationState>();
		private readonly Dictionary<string, OnAnimationDidFinishDelegate> _onAnimationDidFinish = new Dictionary<string, OnAnimationDidFinishDelegate>();
		private string _playingAnimationName;

		public MeshAnimation(Animation animation)
		{
			_animation = animation;
			foreach (AnimationState state in animation)
			{
				_animationStates[state.name] = state;
			}
		}

		public Animation animation
		{
			get { return _animation; }
		}

		public Dictionary<string, AnimationState> animationStates
		{
			get { return _animationStates; }
		}

		/// <summary>
		/// Called by clip name once that clip has finished.
		/// </summary>
		public Dictionary<string, OnAnimationDidFinishDelegate> onAnimationDidFinish
		{
			get { return _onAnimationDidFinish; }
		}

		/// <summary>
		/// The clip started last, or null once stopped.
		/// </summary>
		public string playingAnimationName
		{
			get { return _playingAnimationName; }
		}

		public bool isPlaying
		{
			get { return _animation != null && _animation.isPlaying; }
		}

		public void Play(string name)
		{
			if (_animation.Play(name))
				_playingAnimationName = name;
		}

		public void CrossFade(string name)
		{
			if (!_animationStates.ContainsKey(name))
				return;
			_animation.CrossFade(name);
			_playingAnimationName = name;
		}

		public void Stop(string name)
		{
			_animation.Stop(name);
			if (_playingAnimationName == name)
				_playingAnimationName = null;
		}

		public void StopAll()
		{
			_animation.Stop();
			_playingAnimationName = null;
		}

		public void SetSpeed(string name, float speed)
		{
			AnimationState state;
			if (_animationStates.TryGetValue(name, out state))
				state.speed = speed;
		}

		/// <summary>
		/// Runs the finish callback of the clip, if any.
		/// </summary>
		public void AnimationDone(string name)
		{
			OnAnimationDidFinishDelegate callback;
			if (name != null && _onAnimationDidFinish.TryGetValue(name, out callback) && callback != null)
				callback();
		}

		public override bool Equals(object obj)
		{
			MeshAnimation other = obj as MeshAnimation;
			return other != null && other._animation == _animation;
		}

		public override int GetHashCode()
		{
			return _animation == null ? 0 : _animation.GetHashCode();
		}
	}
}
