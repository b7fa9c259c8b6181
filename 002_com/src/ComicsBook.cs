/*
 * Plays a comic as a sequence of pages (ComicsListController), each fading in its frames at timed
 * points with optional voice clips, over looping-free background music. Start hides every page and
 * chains CalcDelay through them, so every frame's delay becomes an absolute time on one shared
 * clock. Update feeds that clock to the current page until the page reports it is done, then fades
 * it out and moves on, or ends the comic after the last page. StopAnimation works as a skip
 * control: the first call freezes playback on the current page, later calls step page by page, and
 * after the end it releases the music and hands control to LevelManager.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComicsBook: MonoBehaviour
{
	/// <summary>
	/// PLAY runs timed playback in Update; STOP means playback was interrupted and pages advance
	/// only through StopAnimation; END waits for StopAnimation to call LoadNext.
	/// </summary>
	public enum ComicsState
	{
		PLAY = 0,
		STOP ,
		END
	}
	
	public AudioClip musicBackground;
	
	private BaseSoundMediator _currentMusic;
	/// <summary>
	/// Seconds on the comic clock since Start or Replay; it is not reset between pages because
	/// CalcDelay makes frame delays cumulative across all pages.
	/// </summary>
	private float _time;
	private int _currentList;
	private int _listCount;
	
	private ComicsState _state;
	
	public List<ComicsListController> lists;
	public UITweenContainer tweenContainer;
	
    void Start()
    {
		_time = 0f;
		_currentList = 0;
		
		_listCount = lists.Count;
		_state = ComicsState.PLAY;
		
		// Carries the running total through CalcDelay so each page's frames start after the
		// previous page's last frame slot.
		float delay = 0f;
		foreach (ComicsListController item in lists) 
		{
			// Duration 0 makes ShowAllFrame set each widget straight to its tween's start colour,
			// so every page begins hidden with no animation.
			item.ShowAllFrame(false, 0f, 0f);
			delay = item.CalcDelay(delay);
		}
		
		// Without an AudioManager _currentMusic stays null, and Replay, LoadNext and OnDestroy
		// skip the music.
		if (AudioManager.Instance)
		{
			// Needs a scene object named MainCameraPrefab; the music is attached to its transform.
			GameObject mCamera = GameObject.Find("MainCameraPrefab");
			_currentMusic = AudioManager.Instance.Play(musicBackground, mCamera.transform,
				AudioManager.Instance.CurrentMusicVolume, 
				1f, 
				false);
		}
    }
	
    void Update()
	{
		if (_state == ComicsState.PLAY)
		{
			_time += Time.deltaTime;
			// UpdateByTime starts frames whose delay has passed and returns true once all of the
			// page's frames have finished tweening and the clock is past its holdTime.
			bool isEnd = lists[_currentList].UpdateByTime(_time);
			if (isEnd)
			{
				// A page that is not the last fades out over 1 second; the next page's frames then
				// start on later frames as _time passes their delays.
				if (_currentList < _listCount - 1)
				{
					lists[_currentList].ShowAllFrame(false, 1f, 0f);
					_currentList++;
				}
				else if (_currentList == _listCount - 1)
				{
					EndComics();
				}
			}
		}
	}
	
	public void StopAnimation()
	{
		if (_state == ComicsState.STOP)
		{
			// In STOP each call skips one page: the current page fades out in 0.1 s and its voice
			// is released, and the next page fades in over 0.1 s after a 0.1 s delay. On the last
			// page the comic ends instead.
			if (_currentList != _listCount - 1)
			{
				lists[_currentList].ShowAllFrame(false, 0.1f, 0f);
				if(lists[_currentList].currentVoice)
					{
					lists[_currentList].currentVoice.Release();
				}
				_currentList++;
				lists[_currentList].ShowAllFrame(true, 0.1f, 0.1f);
			}
			else
			{
				EndComics();
			}
		}
		else if (_state == ComicsState.END)
		{
			LoadNext();
		}
		else if(_state != ComicsState.END)
		{
			_state = ComicsState.STOP;
			foreach (ComicsListController item in lists) 
			{
				item.ShowAllFrame(false, 0f, 0f);
			}
			lists[_currentList].ShowAllFrame(true, 1f, 0f);
			if(null != lists[_currentList].currentVoice)
				{
				lists[_currentList].currentVoice.Release();
			}
		}
	}
	
	public void Replay()
	{
		// Frame delays from Start are kept, so resetting _time to 0 makes the first page's frames
		// fire again as their delays pass.
		lists[_currentList].ShowAllFrame(false, 0.5f, 0f);
		// Plays the container with the opposite flag to the one EndComics uses.
		tweenContainer.Play(true);
		_currentList = 0;
		_time = 0;
		_state = ComicsState.PLAY;
		if (_currentMusic != null)
		{
			_currentMusic.Source.time = 0f;
			_currentMusic.Source.Play();
		}
	}
	
	public void EndComics()
	{
		// Entering END stops Update from advancing; all page voices are released so none keeps
		// playing over the end screen.
		tweenContainer.Play(false);
		_state = ComicsState.END;
		foreach (ComicsListController item in lists) 
		{
			if (null != item.currentVoice)
			{
				item.currentVoice.Release();
			}
		}
	}
	
	public void LoadNext()
	{
		// The music is released before LevelManager takes over; if there is no LevelManager,
		// nothing further happens.
		if (_currentMusic != null)
		{
			_currentMusic.Release();
		}	
		if (LevelManager.Instance != null)
		{
			LevelManager.Instance.CheckIntroStart();
		}
	}
	
	void OnDestroy()
	{
		if (_currentMusic != null)
		{
			_currentMusic.Release();
		}
	}
}

/// <summary>
/// One comic frame: its tween container, a ready flag set once its reveal has started, its timing
/// and an optional voice clip name.
/// </summary>
[System.Serializable]
public class ComicsFrameAnimation
{
	public UITweenContainer frameTweenContainer;
	[HideInInspector]
	public bool ready;
	/// <summary>
	/// Authored as how long this frame holds before the next one starts; CalcDelay overwrites it
	/// with the frame's absolute start time on the comic clock.
	/// </summary>
	public float delay;
	public string voiceName;
	public bool soundAmbient;
}

/// <summary>
/// One comic page: starts its frames on the shared clock, counts finished tweens and reports when
/// the page is complete.
/// </summary>
public class ComicsListController : MonoBehaviour
{
	[HideInInspector]
	public float holdTime;
	public List<ComicsFrameAnimation> frameList;
	public bool makeHD;
	
	/// <summary>
	/// Voice of the most recently started voiced frame; it is released when another voiced frame
	/// starts.
	/// </summary>
	public BaseSoundMediator currentVoice;
	
	/// <summary>
	/// Number of frames whose tween container has finished, raised by EndAnimation and zeroed
	/// whenever the page is hidden.
	/// </summary>
	private int _countReady;
	
	void Awake()
	{
	}
	
	void OnDestroy()
	{
		if(null != currentVoice)
		{
			currentVoice.Release();
		}
	}
	
	public bool UpdateByTime(float time)
	{
		foreach (ComicsFrameAnimation frame in frameList) 
		{
			// The strict comparison means a frame with delay 0 starts on the first update where
			// time is above 0; ready stops it from starting twice.
			if(frame.delay < time && !frame.ready)
			{
				// Forces a one-second fade with no extra delay, whatever durations ShowAllFrame
				// last wrote into the tweens.
				foreach (UITweenContainer.TargetTweenColor item in frame.frameTweenContainer.colorTweens) 
				{
					item.delay = 0f;
					item.duration = 1f;
				}
				
				if(AudioManager.Instance && !string.IsNullOrEmpty(frame.voiceName))
				{
					if(null != currentVoice)
					{
						currentVoice.Release();
					}
					// The voice is looked up as Comics/<scene>/<voiceName>, while CalcDelay
					// measures a clip whose name also carries a language suffix.
					currentVoice = AudioManager.Instance.Play2DVoice("Comics/" + 
					                                             Application.loadedLevelName + "/"
					                                             + frame.voiceName, 0f);
				}
				frame.frameTweenContainer.Play(false);
				// EndAnimation unsubscribes itself, so each started container adds exactly one to
				// _countReady.
				frame.frameTweenContainer.AllTweensFinished += EndAnimation;
				frame.ready = true;
			}
		}
		
		// Both conditions must hold: with two frames and holdTime 9, if both tweens finish by time
		// 8 the page still reports false until time passes 9.
		if (_countReady == frameList.Count && time > holdTime)
			return true;
		
		return false;
	}
	
	public void EndAnimation(object sender, System.EventArgs e)
	{
		UITweenContainer c = (UITweenContainer)sender;
		
		c.AllTweensFinished -= EndAnimation;
		_countReady++;
	}
	
	/// <summary>
	/// Turns per-frame hold times into absolute start times. Example: baseDelay 5, frame A delay 2
	/// without voice, frame B delay 3 with a 4.5 s clip: A gets 5, B gets 7 and takes 4.5 + 1 = 5.5
	/// s, so holdTime and the return value are 12.5.
	/// </summary>
	public float CalcDelay(float baseDelay)
	{
		foreach (ComicsFrameAnimation frame in frameList) 
		{
			float time = frame.delay;
			// If no AudioManager is present or the clip is not found, the authored delay is used
			// as the frame's hold time.
			if (!string.IsNullOrEmpty(frame.voiceName) && AudioManager.Instance)
			{
				AudioClip clip = AudioManager.Instance.GetAudioVoiceByName("Comics/" + 
                                        Application.loadedLevelName + "/"
				                        + frame.voiceName + "_" + Localization.instance.currentLanguage);
				if (clip != null)
				{
					time = clip.length + 1f;
				}
			}
			frame.delay = baseDelay;
			baseDelay += time;
		}
		holdTime = baseDelay;
		return baseDelay;
	}
	
	void Update()
	{
		// One-shot flag: on the next Update the children are rearranged once and the flag is
		// cleared.
		if (makeHD)
		{
			ArrangeGUI();
			makeHD = false;
		}
	}
	
	void ArrangeGUI()
	{
		for (int i = 0; i < transform.childCount; i++) 
		{
			Transform t = transform.GetChild(i);
			// Doubles x and y of each direct child's local position, keeps z and resets scale to
			// 1.
			t.localPosition = new Vector3(t.localPosition.x * 2f, t.localPosition.y * 2f, t.localPosition.z);
			t.localScale = new Vector3(1f, 1f, 1f);
			
			UILabel label = t.GetComponentInChildren<UILabel>();
			if (label)
			{
				// Each child's first label gets a LabelView pointing back at that child.
				LabelView view = label.gameObject.AddComponent<LabelView>();
				view.ownerScale = t;
			}
		}
	}
	
	public void ShowAllFrame(bool show, float duration, float delay)
	{
		// Only hiding resets the finished count, so the page counts its frames from zero the next
		// time it plays.
		if(!show)
		{
			_countReady = 0;
		}
		
		foreach (ComicsFrameAnimation frame in frameList) 
		{
			foreach (UITweenContainer.TargetTweenColor item in frame.frameTweenContainer.colorTweens) 
			{
				item.delay = delay;
				item.duration = duration;
			}
			// Duration 0 applies the end colour at once: the tween's to colour when showing, its
			// from colour when hiding, without playing the container.
			if (duration == 0f)
			{
				foreach (UITweenContainer.TargetTweenColor item in frame.frameTweenContainer.colorTweens) 
				{
					// Each tween target must carry a UIWidget.
					UIWidget w = item.target.GetComponent<UIWidget>();
					if (show)
					{
						w.color = item.to;
					}
					else
					{
						w.color = item.from;
					}
				}
			}
			else
			{
				frame.frameTweenContainer.Play(!show);
			}
			// ready follows visibility: shown frames are not restarted by UpdateByTime, hidden
			// ones can be started again.
			frame.ready = show;
		}
	}
}
