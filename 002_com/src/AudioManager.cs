/*
 * A singleton Mediator that keeps a pool of sound objects and routes every music, ambient, effect
 * and voice clip through them. Each clip is tagged with an AudioType, so volume, mute, pause and
 * stop operations can act per category. Awake publishes Instance and calls WarmUp to fill the
 * pool; Start then restores mute flags and volumes from PlayerPrefs, seeding missing keys from
 * GlobalPreferences. The Play overloads take a free pooled object, place it and start it, while
 * StartMusic, PlayEvent, Play2DVoice, Play2DSound and PlayGUISound choose the clip, volume and
 * type. LateUpdate periodically plays a random tower voice line picked from the registered voice
 * groups and the current combat state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using com.fenbenix.td.utils.pool;
using UnityEngine;

using System.Linq;

public class AudioManager : Mediator
{    
	/// <summary>
	/// Mute flags. The Current*Volume getters turn a set flag into volume 0 while the stored volume
	/// is kept, so unmuting brings back the previous level.
	/// </summary>
	bool _musicMute = false;
	bool _soundMute = false;
	bool _voiceMute = false;
	
	/// <summary>
	/// Per-screen theme entries. StartMusic compares their levelKey with a given key or a fixed
	/// menu key and uses the first match.
	/// </summary>
	public GameMusicLib[] gameThemeList;

    /// <summary>
    /// Parent transform for the music and ambient sources that StartMusic starts.
    /// </summary>
    private GameObject mainCam = null;
    /// <summary>
    /// Used only by PlayGUISound, which fills it on first use.
    /// </summary>
    private Camera cam = null;
    /// <summary>
    /// Fallback emitter when a Play call gets a null transform. It is filled from Camera.main
    /// wherever it is found to be still null.
    /// </summary>
    private Transform camTransform = null;
    /// <summary>
    /// Set by PauseAudio from its soundPause argument. PlayEvent reads it so that pausable effects
    /// begin already paused while effects are paused.
    /// </summary>
    private bool _pauseSound = false;

    /// <summary>
    /// Turns on the periodic tower voice lines. Start builds voiceDict only when this is true, and
    /// LateUpdate checks it again.
    /// </summary>
    public bool towerSounds = false;
    /// <summary>
    /// Delay in milliseconds before the next voice line, counted from _lastVoiceCall, which holds
    /// Time.time in seconds.
    /// </summary>
    private int _nextVoiceTimeout = 0;
    private float _lastVoiceCall = 0;
    /// <summary>
    /// Keys have the form "&lt;group&gt;_&lt;state&gt;", where state is "idle" or "combat".
    /// </summary>
    private Dictionary<string, LibrarySound[]> voiceDict = null;

	public AudioManager()
	{
	}

    public static AudioManager Instance { get; private set; }

    /// <summary>
    /// Pool of sound objects. Its BusyObjects are the ones in use, and every volume, pause and stop
    /// loop below walks them.
    /// </summary>
    private ReusableObjectPool<BaseSoundMediator> _soundGOPool;

    float _musicVolume = 0.5f;
    float _soundVolume = 0.5f;
    float _voiceVolume = 0.5f;


    /// <summary>
    /// Relative levels taken from the active GameMusicLib entry by StartMusic. UpdateVolume applies
    /// them again, so later volume changes keep the same ratio: music volume 0.8 with relative 0.5
    /// gives a source volume of 0.4.
    /// </summary>
    float heshRelativeVolumeMusic = 1;
    float heshRelativeVolumeAmbient = 0.5f;

    /// <summary>
    /// Sets the singleton, caches the camera references and fills the pool, so Play calls work from
    /// Start onward.
    /// </summary>
    public override void Awake()
    {
        Instance = this;

        base.Awake();

        mainCam = Camera.mainCamera.gameObject;
        if (null == camTransform)
        {
            camTransform = Camera.main.transform;
        }

		WarmUp();
    }

    /// <summary>
    /// Pre-creates eleven sound objects (indices 0 through 10) and hands them to the pool as its
    /// initial set. When the pool needs more, the creator lambda builds one named after the pool's
    /// current size. The lambda reads _soundGOPool at call time, so it relies on being called only
    /// after this assignment has completed.
    /// </summary>
    public override void WarmUp()
    {   
		base.WarmUp();
        
        LinkedList<BaseSoundMediator> i = new LinkedList<BaseSoundMediator>();

        for(int j = 0; j <= 10; j++)
        {
            i.AddLast(CreateSoundObject(j));
        }

        _soundGOPool = new ReusableObjectPool<BaseSoundMediator>(
            new DefaultCreator<BaseSoundMediator> (
			                                       (arg) =>
			                                       {
				                                       // A null argument yields no new object.
				                                       if (arg != null)
				                                       {
					                                       return CreateSoundObject(_soundGOPool.Size);
				                                       }
				                                       return null;
			                                       }), i);
    }
	
	/// <summary>
	/// Active voice groups. Duplicates are allowed, so a group added twice is drawn twice as often
	/// by LateUpdate's uniform pick.
	/// </summary>
	private List<string> _voiceGroups = new List<string>();

    /// <summary>
    /// Bounds for the random voice delay. With the defaults, a drawn delay falls between 30 000 and
    /// 89 999 ms.
    /// </summary>
    public int maxVoiceTimeoutMS = 90 * 1000; // in milsec
    public int minVoiceTimeoutMS = 30 * 1000; // in milsec
    /// <summary>
    /// Floor applied to each drawn delay, before any first-call division.
    /// </summary>
    public int minNoScaleTimeoutMS = 30 * 1000; // in milsec

    public float towerAmountScaling = 2.0f; // how many towers for X voice calls

    public override void Start () 
	{
        base.Start();

        // Seeds each missing preference from GlobalPreferences, so the reads below always find a
        // key.
        if (!PlayerPrefs.HasKey("soundMute"))
        {
            PlayerPrefs.SetString("soundMute", GlobalPreferences.Instance.GetValue("soundMute").ToString());
        }        
        if (!PlayerPrefs.HasKey("musicMute"))
        {
            PlayerPrefs.SetString("musicMute", GlobalPreferences.Instance.GetValue("musicMute").ToString());
        }
        if (!PlayerPrefs.HasKey("voiceMute"))
        {
            PlayerPrefs.SetString("voiceMute", GlobalPreferences.Instance.GetValue("voiceMute").ToString());
        }
        if (!PlayerPrefs.HasKey("soundVolume"))
        {
            PlayerPrefs.SetFloat("soundVolume", GlobalPreferences.Instance.GetValue("soundVolume").ToFloat());
        }
        if (!PlayerPrefs.HasKey("musicVolume"))
        {
            PlayerPrefs.SetFloat("musicVolume", GlobalPreferences.Instance.GetValue("musicVolume").ToFloat());
        }
        if (!PlayerPrefs.HasKey("voiceVolume"))
        {
            PlayerPrefs.SetFloat("voiceVolume", GlobalPreferences.Instance.GetValue("voiceVolume").ToFloat());
        }

        // The mute fields are parsed before the volumes are set, because the volume setters read
        // them to decide whether to pass the level on to NGUITools. A stored string that
        // Boolean.TryParse rejects is replaced by the global default and written back.
        if (!Boolean.TryParse(PlayerPrefs.GetString("soundMute"), out _soundMute))
        {
            _soundMute = GlobalPreferences.Instance.GetValue("soundMute").ToBool();
            PlayerPrefs.SetString("soundMute", _soundMute.ToString());
        }
        
        if (!Boolean.TryParse(PlayerPrefs.GetString("musicMute"), out _musicMute))
        {
            _musicMute = GlobalPreferences.Instance.GetValue("musicMute").ToBool();
            PlayerPrefs.SetString("musicMute", _musicMute.ToString());
        }

        if (!Boolean.TryParse(PlayerPrefs.GetString("voiceMute"), out _voiceMute))
        {
            _voiceMute = GlobalPreferences.Instance.GetValue("voiceMute").ToBool();
            PlayerPrefs.SetString("voiceMute", _voiceMute.ToString());
        }

        // Goes through the property setters rather than the fields, so each value is persisted
        // again, passed to NGUITools when not muted, and applied to any busy sources.
        SoundVolume = PlayerPrefs.GetFloat("soundVolume");
        MusicVolume = PlayerPrefs.GetFloat("musicVolume");
        VoiceVolume = PlayerPrefs.GetFloat("voiceVolume");

        // voiceDict is built only here. If towerSounds is switched on after Start, LateUpdate
        // keeps skipping because voiceDict stays null.
        if (voiceDict == null && towerSounds)    // yeah, late init
        {
            voiceDict = new Dictionary<string, LibrarySound[]>();
            
            voiceDict.Add("n_tower_combat", Library.instance.voiceNTowerCombat );
            voiceDict.Add("n_tower_idle", Library.instance.voiceNTowerIdle);
        }
	}

    // take random from dict every n sec
	public override void LateUpdate()
	{
		// Base update runs first, then the voice check.
		base.LateUpdate();

        // Plays a voice line only during normal play, with no cutscene or dialog, at least one
        // voice group, a placed-tower list and a main camera, and only once the delay has passed.
        // Elapsed time is compared in milliseconds: with _lastVoiceCall at 10 s and
        // _nextVoiceTimeout at 45 000 ms, the branch first runs after Time.time passes 55 s.
        if (GameManager.Exists &&
            GameManager.Instance.currentGameState == GameStates.Play &&
            voiceDict != null &&
            towerSounds == true &&
            _voiceGroups.Count > 0 &&
            Time.time * 1000 - _lastVoiceCall * 1000> _nextVoiceTimeout &&
            GameManager.Instance.currentPlayState == GamePlayStates.None &&
            GameManager.Instance.currentGameState != GameStates.Pause &&
            GameManager.Instance.currentGameState != GameStates.GameOver &&
            GameManager.Instance.currentGameState != GameStates.Win &&
            GameManager.Instance.currentGameState != GameStates.Lose &&
            !NotificationManager.Instance.IsCutscene &&
            !NotificationManager.Instance.IsDialog &&
            MapManager.Instance != null &&
            MapManager.Instance.placedTowers != null &&
#pragma warning disable 618
            Camera.main != null
#pragma warning restore 618
            )
        {
            // go to list
            System.Random rnd = new System.Random();
            // Uniform pick over the list entries, duplicates included.
            String groupName = _voiceGroups[rnd.Next(_voiceGroups.Count)];

            // check tower combat\idle
            
            string key = "idle";
            // The state becomes "combat" as soon as any tower's shooter has a current target, and
            // stays "idle" otherwise. For group "n_tower" this yields "n_tower_combat" or
            // "n_tower_idle", the two keys Start registers.
            for (int i = 0; i < MapManager.Instance.placedTowers.Count; i++ )
            {
                if ( (null != MapManager.Instance.placedTowers[i].shooter) && 
                     (MapManager.Instance.placedTowers[i].shooter.currentEnemyToShoot != null))
                {
                    key = "combat";
                    break;
                }
            }

            // A group with no matching key plays nothing, but the timer below still restarts, so
            // the next attempt waits a full new delay.
            if (voiceDict.ContainsKey(groupName + "_" + key))
            {
                LibrarySound[] sounds = voiceDict[groupName + "_" + key];

                if (sounds != null)
                {
                    if (sounds.Length > 0)
                    {
                        if (null == this.camTransform)
                        {
                            camTransform = Camera.main.transform;
                        }

                        // random choose note!
                        LibrarySound sound = sounds[rnd.Next(sounds.Length)];

                        // Plays at the camera (null emitter) at the voice volume. It is tagged
                        // VOICE so that voice mute, pause and stop reach it.
                        BaseSoundMediator mediator = Play(sound.source, null, this.CurrentVoiceVolume);
                        mediator.AudioTypeValue = AudioType.VOICE;
                    }
                    else
                    {
                        Logger.LogInfo("sound pool is empty!");
                    }
                }
                else
                {
                    Logger.LogInfo("sound pool is null!");
                }
            }

            // Restarts the timer after every attempt, whether or not a line played.
            CalcNextVoiceTimeout((float)MapManager.Instance.placedTowers.Count / towerAmountScaling, false);
		}
	}

    /// <summary>
    /// Draws the next voice delay and stamps the current time. The delay is minVoiceTimeoutMS plus
    /// a random offset below the max−min span. It is raised to minNoScaleTimeoutMS if lower, then
    /// divided by three when bFirst is set. With the defaults, a draw of 15 000 gives 45 000 ms, or
    /// 15 000 ms on a first call. maxVoiceTimeoutMS must not be below minVoiceTimeoutMS, because
    /// Random.Next throws on a negative bound.
    /// </summary>
    private void CalcNextVoiceTimeout(float scaleFactor, bool bFirst)
    {
        if (scaleFactor < 1)
        {
            scaleFactor = 1f;
        }

        System.Random rnd = new System.Random();
        _lastVoiceCall = Time.time;
        _nextVoiceTimeout = (int)(((float)minVoiceTimeoutMS + (float)rnd.Next(maxVoiceTimeoutMS - minVoiceTimeoutMS)) );
        if (_nextVoiceTimeout < minNoScaleTimeoutMS)
        {
            _nextVoiceTimeout = minNoScaleTimeoutMS;
        }
        if (bFirst)
        {            
            _nextVoiceTimeout /= 3;
        }
    }

    /// <summary>
    /// An empty list stops voice lines, since LateUpdate requires at least one group.
    /// </summary>
    public void RemoveVoiceGroups()
    {
        _voiceGroups.Clear();
    }

    /// <summary>
    /// Null or empty names are ignored. When the list goes from empty to one group, the timer
    /// restarts with the shortened first-call delay, so the first line comes sooner.
    /// </summary>
    public void AddVoiceGroup(String gr)
    {
        if (!String.IsNullOrEmpty(gr))
        {
            if (_voiceGroups.Count == 0)
            {
                CalcNextVoiceTimeout(1, true);
            }

            _voiceGroups.Add(gr);
        }
    }

    /// <summary>
    /// List.Remove drops only the first occurrence, so a group added twice stays active once.
    /// </summary>
    public void RemoveVoiceGroup(String gr)
    {
        if (!String.IsNullOrEmpty(gr))
        {
            _voiceGroups.Remove(gr);
        }
    }

	/// <summary>
	/// Each mute setter stores the flag, persists it as a string, and applies the volume again to
	/// busy sources of the affected types.
	/// </summary>
	public bool MusicMute
	{
		get
		{
			return this._musicMute;
		}
		
		set
		{
			_musicMute = value;
			PlayerPrefs.SetString("musicMute", _musicMute.ToString());
			UpdateVolume(AudioType.MUSIC);
		}
	}
	
	public bool SoundMute
	{
		get
		{
			return this._soundMute;
		}
		
		// Also drives NGUITools' sound volume. It updates ambient as well as effects, because
		// ambient levels are derived from the sound volume.
		set
		{
			_soundMute = value;
			
			if(_soundMute)
				NGUITools.soundVolume = 0;
			else
				NGUITools.soundVolume = _soundVolume;
			
			PlayerPrefs.SetString("soundMute", _soundMute.ToString());
			UpdateVolume(AudioType.SOUND);
			UpdateVolume(AudioType.AMBIENT);
		}
	}
	
    public bool VoiceMute
    {
        get
        {
            return this._voiceMute;
        }
        
        // Mirrors SoundMute for voices and NGUITools.voiceVolume.
        set
        {
            _voiceMute = value;
            
            if(_voiceMute)
                NGUITools.voiceVolume = 0;
            else
                NGUITools.voiceVolume = _voiceVolume;
            
            PlayerPrefs.SetString("voiceMute", _voiceMute.ToString());
            UpdateVolume(AudioType.VOICE);
        }
    }

	/// <summary>
	/// Rewrites the volume of each busy source of the given type from the current level, which is 0
	/// while muted. Ambient is derived from the sound volume: sound 0.6 with relative ambient 0.5
	/// gives 0.3.
	/// </summary>
	public void UpdateVolume(AudioType audioType)
	{
        foreach (var item in _soundGOPool.BusyObjects)
        {
            if (null != item && null != item.Source && item.AudioTypeValue == audioType)
            {
                switch (audioType)
                {
                    case AudioType.MUSIC:
                        item.Source.volume = CurrentMusicVolume * heshRelativeVolumeMusic;
                        break;
                    case AudioType.SOUND:
                        item.Source.volume = CurrentSoundVolume;
                        break;
                    case AudioType.AMBIENT:
                        item.Source.volume = CurrentSoundVolume * heshRelativeVolumeAmbient;
                        break;
                    case AudioType.VOICE:
                        item.Source.volume = CurrentVoiceVolume;
                        break;
                }				
            }
		}
	}
	
	/// <summary>
	/// Releases busy sources whose type has its flag set. Several types can be combined in one
	/// call.
	/// </summary>
	public void EndAudio(bool musicEnd, bool ambientEnd, bool soundEnd, bool voiceEnd)
	{
        // Walks a copy of the busy set, so releases made during the loop do not change what is
        // being iterated.
        var arr = _soundGOPool.BusyObjects.ToArray();
        for (int i = 0; i < arr.Count(); i++)
        {
            var item = arr[i];
            if (null != item && null != item.Source)
            {   
                if (item.AudioTypeValue == AudioType.MUSIC && musicEnd)
                {
                    item.Release();
                }

                if (item.AudioTypeValue == AudioType.AMBIENT && ambientEnd)
                {
                    item.Release();
                }
                
                if (item.AudioTypeValue == AudioType.SOUND && soundEnd)
                {
                    item.Release();
                }

                if (item.AudioTypeValue == AudioType.VOICE && voiceEnd)
                {
                    item.Release();
                }
            }
		}
	}

    /// <summary>
    /// Switches background audio for a screen. Each case first ends some categories, then uses the
    /// first gameThemeList entry whose key matches. If no entry matches, nothing new starts and the
    /// relative volumes keep their previous values.
    /// </summary>
    public void StartMusic(MusicList identity, string specialKey)
    {
        switch (identity)
        {
            // Gameplay: all music and ambient stop, then the level's theme and ambient start
            // looping, both parented to the main camera.
            case (MusicList.GAME_MUSIC):

				// в игре надо убрать все музыки и музыку табличек убрать
                EndAudio(true, true, false,false);
                foreach (GameMusicLib item in gameThemeList)
                {
                    if (item.levelKey == specialKey)
                    {
                        heshRelativeVolumeMusic = item.relativeVolumeMusic;
                        heshRelativeVolumeAmbient = item.relativeVolumeAmbient;

                        // music
                        BaseSoundMediator mediatorMusic = Play(item.musicTheme, mainCam.transform, CurrentMusicVolume * heshRelativeVolumeMusic, 1, true);
                        mediatorMusic.AudioTypeValue = AudioType.MUSIC;

                        // ambient
                       BaseSoundMediator mediatorAmbient = Play(item.ambient, mainCam.transform, CurrentSoundVolume * heshRelativeVolumeAmbient, 1, true);
                       mediatorAmbient.AudioTypeValue = AudioType.AMBIENT;


                        break;
                    }
                }  

                break;
            // Main menu: only ambient is stopped up front.
            case (MusicList.MENU_MUSIC):
     
				//в столе надо убить все игровые музыки
                EndAudio(false, true, false, false);
                foreach (GameMusicLib item in gameThemeList)
                {
                    if (item.levelKey == "Main_menu")
                    {
                        heshRelativeVolumeMusic = item.relativeVolumeMusic;
                        heshRelativeVolumeAmbient = item.relativeVolumeAmbient;

						//проверка нужно ли начинать новую музыку
						bool addNewSFX03 = false;

                        foreach (var item2 in _soundGOPool.BusyObjects)
                        {
                            if (null != item2 && null != item2.Source)
                            {
                                if (item2.AudioTypeValue == AudioType.MUSIC && item2.Source.clip == item.musicTheme)
								{
									addNewSFX03 = true;
									break;	
								}
                            }
                        }

						if (!addNewSFX03)
						{
							EndAudio(true, false, false, false);
							// ambient/music
	                        BaseSoundMediator mediatorMusic = Play(item.musicTheme, mainCam.transform, CurrentMusicVolume * heshRelativeVolumeMusic, 1, false);
	                        mediatorMusic.AudioTypeValue = AudioType.MUSIC;
						}

                        // ambient
                        BaseSoundMediator mediatorAmbient = Play(item.ambient, mainCam.transform, CurrentSoundVolume * heshRelativeVolumeAmbient, 1, true);
                        mediatorAmbient.AudioTypeValue = AudioType.AMBIENT;

                        break;
                    }
                }  

                break;
            // Credits: all music and ambient stop, then the credits theme and its ambient start
            // looping.
            case (MusicList.CREDITS_MUSIC):
              
				// в кредитах надо убить все музыки и пустить кредитную музыку
                EndAudio(true, true, false, false);
                foreach (GameMusicLib item in gameThemeList)
                {
                    if (item.levelKey == "Credits_menu")
                    {                        
                        heshRelativeVolumeMusic = item.relativeVolumeMusic;
                        heshRelativeVolumeAmbient = item.relativeVolumeAmbient;

                        // music
                        BaseSoundMediator mediatorMusic = Play(item.musicTheme, mainCam.transform, CurrentMusicVolume * heshRelativeVolumeMusic, 1, true);
                        mediatorMusic.AudioTypeValue = AudioType.MUSIC;

                        // ambient
                        BaseSoundMediator mediatorAmbient = Play(item.ambient, mainCam.transform, CurrentSoundVolume * heshRelativeVolumeAmbient, 1, true);
                        mediatorAmbient.AudioTypeValue = AudioType.AMBIENT;

                        break;						
                    }
                }

                break;
            // Level select: works like the menu case, but when its theme is not already playing,
            // the new theme starts without ending other music first.
            case (MusicList.LEVEL_SELECT_MUSIC):

                // в выборе уровней убить игровые музыки(которых нет), оставить музыку выбора и из меню сделать
                EndAudio(false, true, false, false);
                foreach (GameMusicLib item in gameThemeList)
                {
                    if (item.levelKey == "LevelSelect_menu")
                    {
                        heshRelativeVolumeMusic = item.relativeVolumeMusic;
                        heshRelativeVolumeAmbient = item.relativeVolumeAmbient;
						
                        //What if we are coming from Main Menu?
                        bool addNewSFX03 = false;

                        foreach (var item2 in _soundGOPool.BusyObjects)
                        {
                            if (null != item2 && null != item2.Source)
                            {
                                if (item2.AudioTypeValue == AudioType.MUSIC && item2.Source.clip == item.musicTheme)
                                {
                                    addNewSFX03 = true;
                                    break;	
                                }
                            }
                        }

                        if (!addNewSFX03)
                        {
                            BaseSoundMediator mediatorMusic = Play(item.musicTheme, mainCam.transform, CurrentMusicVolume * heshRelativeVolumeMusic, 1, false);
                            mediatorMusic.AudioTypeValue = AudioType.MUSIC;
                        }

                        // ambient
                        BaseSoundMediator mediatorAmbient = Play(item.ambient, mainCam.transform, CurrentSoundVolume * heshRelativeVolumeAmbient, 1, true);
                        mediatorAmbient.AudioTypeValue = AudioType.AMBIENT;

                        break;						
                    }
                }

                break;
        }
    }
	
	/// <summary>
	/// Volume setters store the value, persist it and apply it again to busy sources. The sound and
	/// voice setters also pass it to NGUITools unless that category is muted.
	/// </summary>
	public float MusicVolume
    {
		get
        {
			return _musicVolume;
		}
		
		set
        {
            _musicVolume = value;			
			PlayerPrefs.SetFloat("musicVolume", _musicVolume);
			UpdateVolume(AudioType.MUSIC);
		}
	}                        

    /// <summary>
    /// Effective music level: 0 while muted, otherwise the stored volume. The sound and voice
    /// getters below follow the same rule.
    /// </summary>
    public float CurrentMusicVolume
    {
        get
        {
            return this._musicMute ? 0f : this._musicVolume;
        }
    }
	
	public float SoundVolume
    {
		get
        {
			return _soundVolume;
		}
		
		set
        {
            _soundVolume = value;			

            if (!_soundMute)
                NGUITools.soundVolume = value;

            PlayerPrefs.SetFloat("soundVolume", _soundVolume);
			UpdateVolume(AudioType.SOUND);
			UpdateVolume(AudioType.AMBIENT);
		}
    }
	
    public float VoiceVolume
    {
        get
        {
            return _voiceVolume;
        }

        set
        {
            _voiceVolume = value;

            if (!_voiceMute)
                NGUITools.voiceVolume = value;

            PlayerPrefs.SetFloat("voiceVolume", _voiceVolume);
            this.UpdateVolume(AudioType.VOICE);
        }
    }

	public float CurrentSoundVolume
    {
		get
        {
			return this._soundMute ? 0f : this._soundVolume;
		}
	}

    public float CurrentVoiceVolume
    {
        get
        {
			return this._voiceMute ? 0f : this._voiceVolume;
        }
    }

    /// <summary>
    /// Pauses or resumes each category by its flag. Resuming calls Play on any busy source of that
    /// type that is not playing. CheckSoundForDelete runs first, so sources stopped at time zero
    /// are released instead of being restarted by the resume branches.
    /// </summary>
    public void PauseAudio(bool musicPause, bool ambientPause, bool soundPause, bool voicePause)
    {
        _pauseSound = soundPause;
        CheckSoundForDelete();
		
        foreach (var item in _soundGOPool.BusyObjects)
        {
            if (null != item && null != item.Source)
            {
                if (item.AudioTypeValue == AudioType.MUSIC)
                {
                    if (musicPause && item.Source.isPlaying)
                    {
                        item.Source.Pause();
                    }
                    else if (!musicPause && !item.Source.isPlaying)
                    {
                        item.Source.Play ();
                    }
                }

                if (item.AudioTypeValue == AudioType.AMBIENT)
                {
                    if (ambientPause && item.Source.isPlaying)
                    {
                        item.Source.Pause();
                    }
                    else if (!ambientPause && !item.Source.isPlaying)
                    {
                        item.Source.Play ();
                    }
                }
                
                if (item.AudioTypeValue == AudioType.SOUND)
                {
                    if (soundPause && item.Source.isPlaying)
                    {
                        item.Source.Pause();
                    }
                    else if (!soundPause && !item.Source.isPlaying )
                    {
                        item.Source.Play();
                        // A resumed effect no longer counts as started-paused, so
                        // CheckSoundForDelete may release it once it stops at time zero.
                        item.isPausedStart = false;
                    }
                }
                
                if (item.AudioTypeValue == AudioType.VOICE)
                {
                    if (voicePause && item.Source.isPlaying)
                    {
                        item.Source.Pause();
                    }
                    else if (!voicePause && !item.Source.isPlaying )
                    {
                        item.Source.Play();
                    }
                }
			}
		}
    }

    /// <summary>
    /// Releases busy sources that are stopped at time zero, except those flagged isPausedStart.
    /// PlayEvent pauses such sources right after Play, so they also sit at time zero, and the flag
    /// is what keeps them.
    /// </summary>
    public void CheckSoundForDelete()
    {
        var arr = _soundGOPool.BusyObjects.ToArray();
        for (int i = 0; i < arr.Count(); i++)
        {
            var item = arr[i];
            if (null != item && null != item.Source)
            {
                if (item.Source.time == 0 && !item.isPausedStart && !item.Source.isPlaying)
                {
                    item.Release();
                }
            }
        }
    }

    /// <summary>
    /// Releases only effects (SOUND). Music, ambient and voice keep playing.
    /// </summary>
    public void RemoveAllSounds()
    {
        var arr = _soundGOPool.BusyObjects.ToArray();
        for (int i = 0; i < arr.Count(); i++)
        {
            var item = arr[i];
            if (null != item && null != item.Source && item.AudioTypeValue == AudioType.SOUND)
            {
                item.Release();
            }
        }
    }
    
    public AudioClip GetAudioClipByName(String soundLib)
    {
        AudioClip ret = Library.instance.GetSFXByName(soundLib);
        return ret;
    }

    /// <summary>
    /// Searches the idle voice lines first, then the combat ones, by clip name. It returns the
    /// first match, or null if none matches.
    /// </summary>
    public LibrarySound GetLibrarySoundByName(String soundLib)
    {
        LibrarySound ret = null;

        foreach (var item in Library.instance.voiceNTowerIdle)
        {
            if (item.source != null &&
                item.source.name == soundLib
                )
            {
                return item;
            }
        }
        foreach (var item in Library.instance.voiceNTowerCombat)
        {
            if (item.source != null && 
                item.source.name == soundLib
                )
            {
                return item;
            }
        }
        return ret;

    }


    public AudioClip GetAudioVoiceByName(String soundLib)
    {
        return Library.instance.GetVoiceByName(soundLib); 
    }
	
	/// <summary>
	/// Plays a one-shot effect from its SFX entry at the emitter, or at the camera when the emitter
	/// is null. Nothing plays if the clip name is not found.
	/// </summary>
	public void PlayEvent(GameEntitySFXSL soundSL, Transform emitter )
	{
        if (null == emitter)
        {
            emitter = camTransform;
        }

        AudioClip audioClip = Library.instance.GetSFXByName(soundSL.source);

        if (audioClip != null)
        {
            float timeScale = 1;
            // With timeScale set, pitch follows the game speed, for example 2 at double speed. A
            // stopped game (timeScale 0) plays at pitch 1.
            if (soundSL.timeScale)
				timeScale = Time.timeScale > 0 ? Time.timeScale : 1;
            
            // Finished sources are released first, so they do not count toward the session limit.
            CheckSoundForDelete();
			
			//Find a count of already playing sounds limit it due to sound settings
            int alreadyPlaying = 0;
			
			// Counts busy effects using the same clip name.
			foreach(var item in _soundGOPool.BusyObjects)
			{                
                if (null != item && null != item.Source && null != item.Source.clip)
				{
                    if (item.AudioTypeValue == AudioType.SOUND && item.Source.clip.name == audioClip.name)
					{
						alreadyPlaying++;
					}
				}
			}
				
			// A sessionLimit of 0 or below means no cap. With a limit of 3 and three copies of the
			// clip already playing, this one is skipped.
			if (alreadyPlaying >= soundSL.sessionLimit && soundSL.sessionLimit > 0)
            {
                return;   
            }
			
            BaseSoundMediator mediator = Play(audioClip, emitter, CurrentSoundVolume * soundSL.relativeVolume, timeScale, false);
            mediator.isPausable = soundSL.pausable;
            mediator.AudioTypeValue = AudioType.SOUND;

            // While effects are paused, a pausable effect starts paused and is flagged
            // isPausedStart, so CheckSoundForDelete keeps it until PauseAudio resumes it.
            if(_pauseSound && soundSL.pausable)
            {
                mediator.isPausedStart = true;
                mediator.Source.Pause();
            }
        }
	}

    /// <summary>
    /// Releases the first busy source whose clip name equals the entry's source name, whatever its
    /// type. Other copies keep playing.
    /// </summary>
    public void StopEvent(GameEntitySFXSL soundSL)
    {        
		foreach (var item in _soundGOPool.BusyObjects.ToArray())
		{
            if ( null != item &&
				null != item.Source && 		
				null != item.Source.clip &&
				item.Source.clip.name == soundSL.source)
			{
				item.Release();
                break;
			}
		}
    }

    /// <summary>
    /// Shortcut overloads default to the current sound volume, then to pitch 1 without looping.
    /// </summary>
    public BaseSoundMediator Play(AudioClip clip, Transform emitter)
    {
        return Play(clip, emitter, CurrentSoundVolume);
    }

    public BaseSoundMediator Play(AudioClip clip, Transform emitter, float volume)
    {
        return Play(clip, emitter, volume, 1, false);
    }
    /// <summary>
    /// Takes a free pooled object and parents it to the emitter so it follows that transform. It
    /// then starts playback with linear rolloff from 0 to 3000 units and no doppler. It returns
    /// null when the pool yields no object.
    /// </summary>
    public BaseSoundMediator Play(AudioClip clip, Transform emitter, float volume, float pitch, bool loop)
    {
        if (null == emitter)
        {
            emitter = camTransform;
        }

        BaseSoundMediator mediator = _soundGOPool.GetFreeObject(_soundGOPool.Size);

        if (null != mediator)
        {
            mediator.Activate();

            mediator.info.transform.position = emitter.position;
            mediator.info.transform.parent = emitter;

            mediator.Source.clip = clip;
            mediator.Source.volume = volume;
            mediator.Source.pitch = pitch;
            mediator.Source.loop = loop;
            mediator.Source.dopplerLevel = 0;
            mediator.Source.rolloffMode = AudioRolloffMode.Linear;
            mediator.Source.maxDistance = 3000;
            mediator.Source.minDistance = 0;

            mediator.Source.Play();

            return mediator;
        }

        return null;
    }
    
    public BaseSoundMediator Play(AudioClip clip, Vector3 point)
    {
        return Play(clip, point, CurrentSoundVolume);
    }

    public BaseSoundMediator Play(AudioClip clip, Vector3 point, float volume)
    {
        return Play(clip, point, volume, 1);
    }

	/// <summary>
	/// Plays at a fixed world point without parenting, with linear rolloff between 1000 and 2500
	/// units.
	/// </summary>
	public BaseSoundMediator Play(AudioClip clip, Vector3 point, float volume, float pitch)
	{
        BaseSoundMediator mediator = _soundGOPool.GetFreeObject(_soundGOPool.Size);
		
		if (null != mediator)
		{
			mediator.Activate();
			
            mediator.info.transform.position = point;
			
			mediator.Source.clip = clip;
			mediator.Source.volume = volume;
			mediator.Source.pitch = pitch;
			mediator.Source.dopplerLevel = 0;
			mediator.Source.rolloffMode = AudioRolloffMode.Linear;
			mediator.Source.maxDistance = 2500;
			mediator.Source.minDistance = 1000;
			
            mediator.Source.Play();
			
			return mediator;
		}
		
		return null;
	}

    /// <summary>
    /// Releases every pooled object, busy or not, then the busy effects.
    /// </summary>
    public void ReleaseAll()
    {
        var arr = _soundGOPool.AllObjects.ToArray();
        for (int i = 0; i < arr.Count(); i++)
        {
            var mediator = arr[i];
            mediator.Release();
        }

        RemoveAllSounds();
    }
    
    /// <summary>
    /// Clears the singleton so later callers see no instance.
    /// </summary>
    void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// The camera lookup only gates playback: without a main camera it falls back to any Camera in
    /// the scene, and with none nothing plays. The sound itself goes to camTransform through the
    /// null emitter, and the clip length is passed to Release.
    /// </summary>
    public void PlayGUISound(String soundName)
    {
        if (cam == null)
        {
            cam = Camera.main;
            if (cam == null)
            {
                cam = FindObjectOfType(typeof (Camera)) as Camera;
            }
        }

        if (cam != null) 
        {
            
            BaseSoundMediator mediator = Play(GetAudioClipByName(soundName), null);
            mediator.AudioTypeValue = AudioType.SOUND;
            mediator.Release(mediator.Source.clip.length);
        }
    }

    /// <summary>
    /// Looks up a localized voice clip by appending "_" and the current language to the name.
    /// Without a delay, it plays at the camera as a non-pausable VOICE source and returns that
    /// mediator.
    /// </summary>
    public BaseSoundMediator Play2DVoice(String soundName, float delay = 0)
    {
        if (String.IsNullOrEmpty(soundName))
        {
            return null;
        }

        if (null == camTransform)
        {
            camTransform = Camera.main.transform;
        }

        String baseSoundName = soundName;
        soundName += "_" + Localization.instance.currentLanguage;

        AudioClip audioClip = GetAudioVoiceByName(soundName);
        if (audioClip)
        {
            if(delay > 0)
            {
                // A delayed voice returns null, because the emitter only exists once the coroutine
                // fires. The coroutine receives the unsuffixed name, and Play2DVoice then
                // appends the language once.
                StartCoroutine(PlayVoiceCoroutine(baseSoundName, delay));
                return null;
            }
            else
            {
                BaseSoundMediator mediator = Play(audioClip, camTransform, CurrentVoiceVolume);
                mediator.AudioTypeValue = AudioType.VOICE;
                mediator.isPausable = false;
                return mediator;
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the clip in the voice library by the plain name, with no language suffix. With a
    /// delay, it returns the AudioSource NGUITools gives for the clip and schedules playback, which
    /// happens later on a new pooled source. Without a delay, it returns the pooled source.
    /// </summary>
    public AudioSource Play2DSound(String soundName, float delay = 0)
    {
        if (String.IsNullOrEmpty(soundName))
        {
            return null;
        }

        AudioClip audioClip = GetAudioVoiceByName(soundName);
        if (audioClip)
        {
            if (delay > 0)
            {
                AudioSource audio = NGUITools.GetAudioSource(audioClip);
                if (null != audio)
                {
                   StartCoroutine(PlaySoundCoroutine(soundName, delay)); 
                }
                return audio;
            }
            else
            {
                if (null == camTransform )
                {
                    camTransform = Camera.main.transform;
                }
                BaseSoundMediator mediator = Play(audioClip, camTransform, CurrentSoundVolume);
                mediator.AudioTypeValue = AudioType.SOUND;
                return mediator.Source;
            }
        }
        return null;
    }

    /// <summary>
    /// Waits the delay, then calls the matching 2D method with no delay, which looks the clip up
    /// again.
    /// </summary>
    private IEnumerator PlayVoiceCoroutine(String soundName, float delay)
    {
        yield return new WaitForSeconds(delay);
        Play2DVoice(soundName, 0f);
    }

    private IEnumerator PlaySoundCoroutine(String soundName, float delay)
    {
        yield return new WaitForSeconds(delay);
        Play2DSound(soundName, 0f);
    }

    /// <summary>
    /// StopAllCoroutines cancels every pending delayed voice and sound on this component, not only
    /// sounds. Busy effects are then released.
    /// </summary>
    public void StopPlay2DSound()
    {
        StopAllCoroutines();

        foreach (var item in _soundGOPool.BusyObjects.ToArray())
        {
            if (null != item &&
                null != item.Source &&
                null != item.Source.clip && item.AudioTypeValue == AudioType.SOUND
                )
            {
                item.Release();
            }
        }
    }

    /// <summary>
    /// Instantiates the "SoundObject" prefab, names it with the given index, deactivates it for the
    /// pool, and returns its BaseSoundMediator. It returns null if instantiation yields nothing.
    /// </summary>
    private BaseSoundMediator CreateSoundObject(int i)
    {
        GameObject gameObject = (GameObject)Instantiate(Library.instance.GetOthersByName("SoundObject"), Vector3.zero, Quaternion.identity);

        if (null != gameObject)
        {
            gameObject.name = "SoundObject_" + i;                                   
			BaseSoundMediator soundMediator = gameObject.GetComponent<BaseSoundMediator>();
            soundMediator.Deactivate();
            return soundMediator;
        }
        
        return null;
    }
}
