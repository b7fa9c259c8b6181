/*
 * Queues achievements as they become completed and shows them one at a time through an achievement
 * item and a tween container. On Awake it subscribes to every profile achievement's change event.
 * A change that reports Completed, with the achievement now completed, appends that achievement to
 * the queue. The head of the queue is shown only while the animation is idle; when all tweens
 * finish, the head is dropped and the next one is shown. OnDestroy unsubscribes from the
 * achievements.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.objectmodel;
using com.fenbenix.td.model;

public class AchieveHintsManager : Mediator {

	public static AchieveHintsManager Instance {
		get;
		private set;
	}
	
	UITweenContainer _animation;
	
	private List<Achieve> hintsPool;
	public AchieveItemController achieveController;
	
	public bool isBlock;

	public override void Awake() {
		Instance = this;
		base.Awake();
		
		_animation = gameObject.GetComponentInChildren<UITweenContainer>();
		
		_animation.AllTweensFinished += AnimationFinished;
		
		hintsPool = new List<Achieve>();
		
		BindToProfileAchieves();
	}
	
	
	
	public void BindToProfileAchieves() {
		foreach(Achieve a in ProfileManager.Instance.Profile.Achieves.Values) {
			a.PropertiesChanged += Achieve_PropertiesChanged;
		}
	}
	
	private void Achieve_PropertiesChanged(object sender, PropertiesChangedEventArgs e) {
		
		
		if(e.Contains("Completed")) {
			Achieve ac = sender as Achieve;
			if(ac.Completed) {
				AddAchieve(ac);
			}
		}
	}
	
	public override void Start() {
		base.Start();
		if(hintsPool.Count > 0 && !_animation.Playing)
			ShowPool();
	}
	
	/// <summary>
	/// Only queues the achievement; display begins from Start or when the running animation
	/// finishes.
	/// </summary>
	public void AddAchieve(Achieve achieve) {
		hintsPool.Add(achieve);
	}
	
	private void AnimationFinished(object sender, EventArgs e) {
		
		hintsPool.RemoveAt(0);
		ShowPool();
	}
	
	public void ShowPool() {
		
		if(hintsPool.Count > 0 && !_animation.Playing && hintsPool[0] != null) {
			ShowHint(hintsPool[0]);
		}
	}
	
	private void ShowHint(Achieve achieve) {
		
		achieveController.InitWithAchievment(achieve, true);
		
		_animation.Play(true);
	}
	
	private void OnDestroy() {
		Instance = null;
		if(ProfileManager.Instance!=null)
		{
			foreach(Achieve a in ProfileManager.Instance.Profile.Achieves.Values) {
				a.PropertiesChanged -= Achieve_PropertiesChanged;
			}
		}
	}
}
