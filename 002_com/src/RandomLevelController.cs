/*
 * Drives a random-level marker on the level select map. It binds to the LevelPointControl of the
 * LevelPointPlace it is parented under and mirrors that button's visibility. It lays a dotted path
 * from the point's place to its own place with WaySpline.FindSplineDots. UpdateView picks the icon
 * and idle effect from the level's map pattern. A level with NEW status stays hidden until Update,
 * once the map allows it, starts a one-time reveal that shows the dots one by one and then the
 * button; the map tracks this through AddAnimObject and RemoveAnimObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.model;
using com.fenbenix.td.level;

public class RandomLevelController : MonoBehaviour {
	/// <summary>
	/// Default idle effect, replaced in UpdateView according to the level's map pattern.
	/// </summary>
	private string _normalfxName = "fxShipIdle";
	public UIButtonWithImageController button;
	public Transform place;
	/// <summary>
	/// Stays empty until UpdateView sees a listed pattern; while it is empty, OnPress and OnHover
	/// leave the sprites alone.
	/// </summary>
	private string _levelIcoName;
	private LevelStatistic _levelStat;
	public LevelStatistic LevelStat {
		get { return _levelStat; }
		set {
			_levelStat = value;
			// _new remembers that the level arrived as NEW. It outlives the BROWSED mark so the
			// reveal can play the opening effect, and it is cleared at the end of Showing.
			if(_levelStat != null && _levelStat.Status == (byte)LevelStatistic.CompletedStatus.NEW) {
				_new = true;
			} else {
				_new = false;
			}
			HandleButtonIsVisibleChanged(button, System.EventArgs.Empty);

			// _map is found in Awake, so this setter depends on Awake having run.
			if(_levelStat != null && _levelStat.Status == (byte)LevelStatistic.CompletedStatus.NEW) {
				_map.AddAnimObject(this);
			}
			}
	}
	
	public GameObjectReusable currentParticle = null;
	public GameObject wayDotPrefab;
	public Animation newLevelAnim;
	private bool _new = false;
	
	/// <summary>
	/// Spacing between path dots in local units; FindSplineDots raises any value at or below 1 to
	/// 1.
	/// </summary>
	public float delta = 5.0f;
	private List<UISprite> _dots = new List<UISprite>();
	private Transform _transform;
	private Transform _parent;
	private LevelPointControl _levelPointControl;
	private LevelSelectMap _map;
	
	private void Awake() {
		_transform = transform;
		_parent = _transform.parent; 
		button.IsVisibleChanged += new System.EventHandler(HandleButtonIsVisibleChanged);
		button.IsEnabledChanged += new System.EventHandler(HandleButtonIsEnabledChanged);
		_map = NGUITools.FindInParents<LevelSelectMap>(gameObject);
	}
	
	private void Start () {
		HandleButtonIsVisibleChanged(button, System.EventArgs.Empty);
	}
	
	private void HandleButtonIsEnabledChanged(object sender, System.EventArgs e) {
		if(button.IsEnabled) {
			if(currentParticle != null) {
				currentParticle.ParticleSystem.Play();
			}
		} else {
			if(currentParticle != null) {
				currentParticle.ParticleSystem.Stop();
			}
		}
	}
	
	private void HandleButtonIsVisibleChanged(object sender, System.EventArgs e) {
		// While the level is still NEW, a visible button is forced hidden and the view is not
		// refreshed here. The button becomes visible through Showing, which marks the level
		// BROWSED first.
		if(_levelStat != null && _levelStat.Status == (byte)LevelStatistic.CompletedStatus.NEW && button.isVisible) {
			button.IsVisible = false;
			return;
		}	
		UpdateView();
	}
	
	private void ShowDots(bool show) {
		foreach(UISprite dot in _dots) {
			dot.enabled = show;
		}
	}
	
    public void Update() {
        if(_parent != _transform.parent) {
            _parent = _transform.parent;
			// Under the object named Map the marker has no level point, so it drops the old
			// control and hides. Elsewhere it binds to the LevelPointControl inside the nearest
			// LevelPointPlace ancestor.
			if(_parent.name != "Map") {
				LevelPointPlace thisLevelPointPlace = NGUITools.FindInParents<LevelPointPlace>(gameObject);
				if (thisLevelPointPlace != null) {
					LevelPointControl currentLevelPoint = thisLevelPointPlace.GetComponentInChildren<LevelPointControl>();				
					// The handler on the old control is removed before subscribing to the new one,
					// so one control at a time drives visibility.
					if(_levelPointControl != null) {
						_levelPointControl.button.IsVisibleChanged -= new System.EventHandler(Handle_levelPointControlbuttonIsVisibleChanged);	
					}
					_levelPointControl = currentLevelPoint;
					// Mirrors the point's visibility, then UpdateDots rebuilds the path toward the
					// new point.
					button.IsVisible = _levelPointControl.button.isVisible;
					_levelPointControl.button.IsVisibleChanged += new System.EventHandler(Handle_levelPointControlbuttonIsVisibleChanged);
					UpdateDots();
				} else {
					if(_levelPointControl != null) {
						_levelPointControl.button.IsVisibleChanged -= new System.EventHandler(Handle_levelPointControlbuttonIsVisibleChanged);	
					}
					button.IsVisible = false;
					_levelPointControl = null;	
				}
			} else {
				if(_levelPointControl != null) {
					_levelPointControl.button.IsVisibleChanged -= new System.EventHandler(Handle_levelPointControlbuttonIsVisibleChanged);	
				}
				button.IsVisible = false;
				_levelPointControl = null;
				
			}
        }
		// StartShow sets the status to BROWSED, so the reveal starts once.
		if(_levelStat != null && _levelStat.Status == (byte)LevelStatistic.CompletedStatus.NEW && _map.canShowNewPoints && _levelPointControl != null && _levelPointControl.button.isVisible) {
			_map.AddAnimObject(this);
			StartShow(0.5f);
		} 
    }
	
	private void Handle_levelPointControlbuttonIsVisibleChanged(object sender, System.EventArgs e) {
		bool val = (sender as UIControl).isVisible;
		// Follows the point's button, except that a NEW level stays hidden when the point appears.
		if(val && _levelStat != null && _levelStat.Status == (byte)LevelStatistic.CompletedStatus.NEW) {
			button.IsVisible = false;
		} else {
			button.IsVisible = val;
		}
	}
	
	public void UpdateDots() {
		// Both ends are converted into this marker's local space because the dots are its children
		// and are placed by localPosition.
		Vector3 pos = _levelPointControl.place.transform.position;
		pos = _transform.InverseTransformPoint(pos);
		
		
		Vector3 posTarget = place.position;
		posTarget = _transform.InverseTransformPoint(posTarget);
		
		// Dots come out about delta apart from the point's place toward this marker's place and
		// stop within delta of the end. With delta 5, a path 50 units long gives about ten dots.
		Vector3[] sD = WaySpline.FindSplineDots(new Vector3[2]{pos, posTarget}, delta);
		UISprite newDot;
		for(int i = 0; i < sD.Length; i++) {
			 if (_dots.Count <= i) {
                newDot = (Instantiate(wayDotPrefab) as GameObject).GetComponent<UISprite>();
                newDot.transform.parent = this.transform;
				newDot.transform.localScale = newDot.transform.lossyScale;
                _dots.Add(newDot);                  
            }
			newDot = _dots[i];
			newDot.transform.localPosition = sD[i];
		}
		while(_dots.Count > sD.Length) {
			Destroy(_dots[_dots.Count - 1]);
			_dots.RemoveAt(_dots.Count - 1);
		}
		HandleButtonIsVisibleChanged(button, System.EventArgs.Empty);
	}
	
	private void StartShow(float duration) {
		// Splits the duration evenly over the dots: 0.5 seconds over 10 dots waits 0.05 seconds
		// per dot.
		_levelStat.Status = (byte)LevelStatistic.CompletedStatus.BROWSED;
		button.IsVisible = false;
		StartCoroutine(Showing(duration / _dots.Count));
	}
	
	private System.Collections.IEnumerator Showing(float delta) {
		if(_dots != null && _dots.Count != 0) {
			foreach(UISprite dot in _dots) {
				dot.enabled = true;
				yield return new WaitForSeconds(delta);
			}
		} else {
			yield return new WaitForSeconds(delta);
		}
		// Marked again in case the statistic was set anew during the reveal.
		if(_levelStat != null) {
			_levelStat.Status = (byte)LevelStatistic.CompletedStatus.BROWSED;
		}
		// With the status now BROWSED, HandleButtonIsVisibleChanged no longer forces the button
		// hidden.
		button.IsVisible = true;
		yield return new WaitForSeconds(1); 
		// Until here _new is true, so a view update during this second chooses fxItemOpen.
		// Clearing it and calling UpdateView switches to the pattern's idle effect.
		_new = false;
		UpdateView();
		_map.RemoveAnimObject(this);
	} 
	
	private void StartFx(string key) {
		// A null or empty key only releases any running effect.
		if(string.IsNullOrEmpty(key)) {
			if(currentParticle != null)
				currentParticle.Release();
			currentParticle = null;
			return;		
		} else {
		
		// An effect is attached only when the button background has a child named after the key.
		// It is parented there at zero offset and unit scale.
		if(currentParticle == null) {
			Transform effectPosition = button.background.transform.FindChild(key);
			if(effectPosition != null) {
				currentParticle = Library.instance.GetUIFXObjectByName(key);
				if(!currentParticle.gameObject.active) {
					currentParticle.gameObject.active = true;
				}
				currentParticle.transform.parent = effectPosition;
				currentParticle.transform.localPosition = Vector3.zero;
				currentParticle.transform.localScale = Vector3.one;
				if(button.IsEnabled) {
					currentParticle.ParticleSystem.Play();
				}
			}
		} else {
			// A running effect with the same name is reused; a different one is released before
			// the new one is fetched.
			if(currentParticle.name == key) {
				if(button.IsEnabled) {
					currentParticle.ParticleSystem.Play();
				}
			} else {
				currentParticle.Release();
				currentParticle = null;
				Transform effectPosition = button.background.transform.FindChild(key);
				if(effectPosition != null) {
					currentParticle = Library.instance.GetUIFXObjectByName(key);
					if(!currentParticle.gameObject.active) {
						currentParticle.gameObject.active = true;
					}
					currentParticle.transform.parent = effectPosition;
					currentParticle.transform.localPosition = Vector3.zero;
					currentParticle.transform.localScale = Vector3.one;
					if(button.IsEnabled) {
						currentParticle.ParticleSystem.Play();
					}
				}
			}
		}
		
		}
	}
	
	 
	private void UpdateView() {
		// A hidden button hides the dots and stops the new-level animation, putting the background
		// back at its origin.
		if(!button.isVisible) {
			ShowDots(false);
			
			if(newLevelAnim != null && newLevelAnim.isPlaying) {
				newLevelAnim.Stop();
				button.background.transform.localPosition = Vector3.zero;
			}	
					
		} else {
			ShowDots(true);
			
			if(newLevelAnim != null && !newLevelAnim.isPlaying) {
				newLevelAnim.Play();
			}	
			
			if(_levelStat != null) {
				// Patterns not listed keep the previous icon and effect name.
				switch(_levelStat.LevelSL.mapPattern) {
				case MapPatterns.Prime1:
				case MapPatterns.Prime:
					button.background.spriteName = _levelIcoName = "icon_chud";
					_normalfxName = "fxChudIdle";
					break;
				case MapPatterns.Health1:
				case MapPatterns.Health:
					button.background.spriteName = _levelIcoName = "icon_artefact";
					_normalfxName = "fxArtefactIdle";
					break;
				case MapPatterns.Health2:
					button.background.spriteName = _levelIcoName = "icon_ship";
					_normalfxName = "fxShipIdle";
					break;
				case MapPatterns.Prime2:
					button.background.spriteName = _levelIcoName = "icon_primetower";
					_normalfxName = "fxPrimetowerIdle";
					break;
				}
				
				// Only BROWSED levels get an effect; any other status, such as NEW, releases it.
				if(_levelStat.Status == (byte)LevelStatistic.CompletedStatus.BROWSED) {
					if(_new) {
						StartFx("fxItemOpen");
					} else {
						StartFx(_normalfxName);
					}
				} else {
					StartFx(null);			
				}				
			}
		}
	}
	
	private void OnPress(bool isPressed) {
		if(!string.IsNullOrEmpty(_levelIcoName)) {
			// For example, "icon_chud" becomes "icon_chud_over" while pressed, and the round frame
			// switches the same way.
			button.background.spriteName = isPressed ? _levelIcoName + "_over" : _levelIcoName;
			button.image.spriteName = isPressed ? "icon_round_over" : "icon_round";	
		}
	}

	void OnHover (bool isOver)
	{
		if(!string.IsNullOrEmpty(_levelIcoName)) {
			button.background.spriteName = isOver ? _levelIcoName + "_over" : _levelIcoName;
			button.image.spriteName = isOver ? "icon_round_over" : "icon_round";	
		}
	}
}
