/*
 * Runs the wave HUD: wave counter, stage countdown, the optional timeline and queue views, and the
 * button that calls the next wave early. Awake subscribes to GameManager state changes and to
 * WavesManager wave and stage changes, and OnDestroy removes those subscriptions. Every stage or
 * wave change disables the call button and stamps the cooldown start in WavesManager's global play
 * time. Update re-enables the button once the cooldown has passed and WavesManager allows another
 * call. A click calls the wave and shows any early-call bonus in a tweened field; when the tween
 * finishes, the button image comes back.
 */
using System;
using System.Collections;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using UnityEngine;

public class SessionWavesInfoPanelController : Mediator
{
    public WavesTimeLine wavesTimeLine;
    public WavesQueueLine wavesQueueLine;
    public UILabel hintLabel;

	public UILabel stageTimeLabel;
	public UILabel wavesLabel;

	public UIButtonWithImageController callWaveButton;
    /// <summary>
    /// This is the minimum gap, in WavesManager global play time, between a wave change, stage
    /// change or call and the button becoming usable again.
    /// </summary>
    public float callWaveCooldown = 1f;
    private UIImageButton _callWaveImageButton;
    private IconTextFieldController _callWaveBonusTextfield;
    private UITweenContainer _callWaveBonusTween;

    /// <summary>
    /// Holds the global play time at which the cooldown started, not the time remaining. Update
    /// enables the button once the current time exceeds it by more than callWaveCooldown, e.g. a
    /// stamp of 40 and a cooldown of 1 needs a time above 41. A value of zero lets the button
    /// return as soon as global time passes the cooldown itself.
    /// </summary>
    private float _nextWaveCooldownTimer;

    /// <summary>
    /// Holds the last non-null stage from CurrentStageHasChanged; UpdateStageTime and CallNextWave
    /// read it.
    /// </summary>
    private StageSL _currentStage;
    public override void Awake()
    {
        base.Awake();

        GameManager.Instance.onStateChanged += GameStateHasChanged;

        WavesManager.Instance.onWaveChanged += CurrentWaveHasChanged;
        WavesManager.Instance.onStageChanged += CurrentStageHasChanged;

        if (callWaveButton == null)
            callWaveButton = GameObject.Find("CallWaveButton").GetComponent<UIButtonWithImageController>();

        // The image button must sit on the same object as callWaveButton. Throughout this class it
        // is reset and disabled together with isEnabled.
        _callWaveImageButton = callWaveButton.GetComponent<UIImageButton>();

        _callWaveBonusTextfield = SearchForGameObject(info.transform, "CallWaveBonus").GetComponent<IconTextFieldController>();
        // The bonus field starts hidden. When its tween container finishes, CallWaveTweenFinished
        // hides the field again and restores the button image.
        _callWaveBonusTextfield.Show(false);
        _callWaveBonusTween = _callWaveBonusTextfield.GetComponent<UITweenContainer>();
        _callWaveBonusTween.AllTweensFinished += CallWaveTweenFinished;
    }

    /// <summary>
    /// GameOver and Win hide both wave lines and their hints and disable the button. Reset also
    /// hides the lines, but shows the hints, clears the cooldown stamp and restores the default
    /// wave icon. Pause and Resume affect only the queue line.
    /// </summary>
    private void GameStateHasChanged(object sender, EventArgs e) {
        GameStates state = (GameStates) (int) sender;
        if (state == GameStates.GameOver || state == GameStates.Win) {
            if (wavesTimeLine != null) {
                wavesTimeLine.WavesShown = false;
                wavesTimeLine.hintLabel.enabled = false;
            }

            if (wavesQueueLine != null) {
                wavesQueueLine.Stop();
                wavesQueueLine.WavesShown = false;
                wavesQueueLine.hintLabel.enabled = false;
            }

            wavesLabel.text = string.Empty;

            callWaveButton.isEnabled = false;
            // Disabling the image button leaves its target on whatever sprite was last set, so the
            // normal sprite is put back first. The same pair of lines comes before every disable
            // in this class.
            _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
            _callWaveImageButton.enabled = false;
        } else if (state == GameStates.Reset) {
            wavesLabel.text = string.Empty;
            if (wavesTimeLine != null) {
                wavesTimeLine.WavesShown = false;
                wavesTimeLine.hintLabel.enabled = true;
            }

            if (wavesQueueLine != null) {
                wavesQueueLine.Stop();
                wavesQueueLine.WavesShown = false;
                wavesQueueLine.hintLabel.enabled = true;
            }

            callWaveButton.isEnabled = false;
            _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
            _callWaveImageButton.enabled = false;
            _nextWaveCooldownTimer = 0;
            callWaveButton.image.spriteName = "waveIco";
            callWaveButton.image.MarkAsChanged();
            // After the sprite name changes, the image is marked changed and resized to the
            // sprite's native size.
            callWaveButton.image.MakePixelPerfect();
        } else if (state == GameStates.Pause) {
            if (wavesQueueLine != null) {
                wavesQueueLine.Pause();
            }
        } else if (state == GameStates.Resume) {
            if (wavesQueueLine != null) {
                wavesQueueLine.Resume();
            }
        }
    }
	
	/// <summary>
	/// Labels left unassigned in the inspector are looked up by name. Click is hooked here, and the
	/// button starts disabled until Update's cooldown check turns it on.
	/// </summary>
	public override void Start() {
		base.Start();

		if (hintLabel == null)
			hintLabel = GameObject.Find("HintLabel").GetComponent<UILabel>();
		
		if (stageTimeLabel == null)
			stageTimeLabel = GameObject.Find("StageTimeLabel").GetComponent<UILabel>();
		
		if (wavesLabel == null)
			wavesLabel = GameObject.Find("WavesLabel").GetComponent<UILabel>();

        callWaveButton.Click += CallNextWave;
        callWaveButton.isEnabled = false;
        _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
	    _callWaveImageButton.enabled = false;

	    if (wavesTimeLine != null && wavesTimeLine.WavesShown) {
	        wavesLabel.text = string.Empty;
	        wavesTimeLine.WavesShown = false;
	        wavesTimeLine.hintLabel.enabled = true;
	    }

	    if (wavesQueueLine != null && wavesQueueLine.WavesShown) {
	        wavesLabel.text = string.Empty;
	        wavesQueueLine.WavesShown = false;
	        wavesQueueLine.hintLabel.enabled = true;
	    }
	}

    /// <summary>
    /// Each new stage hands its wave list to both lines and stamps the cooldown, so the button
    /// waits callWaveCooldown from this point. The caption counts from zero, e.g. 5 waves gives
    /// 0/5, and is empty when the stage has no waves.
    /// </summary>
    public void CurrentStageHasChanged(object sender, StageChangedEventArgs e) {
        if (wavesTimeLine != null) {
            wavesTimeLine.WaveStates = WavesManager.Instance.StageWaves;
            wavesTimeLine.SetGetPlayTimeFunc(GetPlayTime);
        }

        if (wavesQueueLine != null) {
            wavesQueueLine.WaveStates = WavesManager.Instance.StageWaves;
        }

        string waveCaption = (e.WaveStates.Length > 0) ? "0/" + e.WaveStates.Length : string.Empty;

     
        callWaveButton.isEnabled = false;
        _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
        _callWaveImageButton.enabled = false;
        _nextWaveCooldownTimer = GetGlobalTime();
        if (null != wavesLabel) {
            wavesLabel.text = waveCaption;
        }

        if (e.CurrentStage != null) {
            // Battle stages show the wave lines. Any other stage hides them, shows their hints and
            // switches the hint text to the building-phase message.
            if (e.CurrentStage.type == StageType.Battle) {
                if (wavesTimeLine != null) {
                    wavesTimeLine.WavesShown = true;
                    wavesTimeLine.hintLabel.enabled = false;
                }

                if (wavesQueueLine != null) {
                    wavesQueueLine.WavesShown = true;
                    wavesQueueLine.hintLabel.enabled = false;
                }
            } else {
                if (wavesTimeLine != null) {
                    wavesTimeLine.WavesShown = false;
                    wavesTimeLine.hintLabel.enabled = true;
                }

                if (wavesQueueLine != null) {
                    wavesQueueLine.WavesShown = false;
                    wavesQueueLine.hintLabel.enabled = true;
                }

                hintLabel.text = Localization.instance.Get("#BUILDING_PHASE");
            }

            _currentStage = e.CurrentStage;
            stageTimeLabel.enabled = true;
            UpdateStageTime();
        } else {
            stageTimeLabel.enabled = false;
        }
    }

    public void CurrentWaveHasChanged(object sender, WaveChangedEventArgs e) {
        // The caption uses the one-based index of the current wave, e.g. waveIndex 2 of 5 waves
        // gives 3/5. A null wave shows 0/5 and clears the cooldown stamp instead of restarting it.
        string waveCaption = ((e.CurrentWave != null) ? (e.CurrentWave.waveIndex + 1).ToString() : "0") + "/" + e.WaveStates.Length;
        if (e.CurrentWave == null) {
            _nextWaveCooldownTimer = 0;
        } else {
            callWaveButton.isEnabled = false;
            _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
            _callWaveImageButton.enabled = false;
            _nextWaveCooldownTimer = GetGlobalTime();
            // The button icon previews the next wave. It uses the wave's own icon if set,
            // otherwise the default icon of its enemy type from ResourceManager's creeps, or
            // waveIco when no next wave exists.
            if (WavesManager.Instance.NextWaveState != null && WavesManager.Instance.NextWaveState.Wave != null) {
                if (WavesManager.Instance.NextWaveState.Wave.icon != null) {
                    callWaveButton.image.spriteName = WavesManager.Instance.NextWaveState.Wave.icon;
                } else {
                    callWaveButton.image.spriteName =
                        ResourceManager.Instance.Creeps.GetEntityWithName(WavesManager.Instance.NextWaveState.Wave.enemyType)
                            .defaultIcon;
                }
            } else {
                callWaveButton.image.spriteName = "waveIco";
            }

            callWaveButton.image.MarkAsChanged();
            callWaveButton.image.MakePixelPerfect();
        }

        if (null != wavesLabel) {
            wavesLabel.text = waveCaption;
        }

        // A wave change always brings the lines into view, even after a non-battle stage has
        // hidden them.
        if (wavesTimeLine != null && !wavesTimeLine.WavesShown) {
            wavesTimeLine.WavesShown = true;
            wavesTimeLine.hintLabel.enabled = false;
        }

        if (wavesQueueLine != null && !wavesQueueLine.WavesShown) {
            wavesQueueLine.WavesShown = true;
            wavesQueueLine.hintLabel.enabled = false;
        }

        if (e.CurrentWave != null) {
            if (wavesTimeLine != null) {
                wavesTimeLine.BlinkIcon(e.CurrentWave);
            }

            if (wavesQueueLine != null) {
                wavesQueueLine.BlinkIcon(e.CurrentWave);
            }
        }
    }

    public override void Update() {
        base.Update();
        UpdateStageTime();

        //кулдаун кнопки вызова новой волны
        if (Time.frameCount%60 == 0 && GameManager.Instance.currentGameState == GameStates.Play) {
            // This runs only on every 60th frame during Play, so at 60 frames per second the
            // button can appear up to about a second after the cooldown has passed.
            if (!callWaveButton.isEnabled && (GetGlobalTime() - _nextWaveCooldownTimer > callWaveCooldown)) {
                if (WavesManager.Instance.CheckWaveCountLimitaionForNextWaveCall()) {
                    callWaveButton.isEnabled = true;
                    _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
                    _callWaveImageButton.enabled = true;
                }
            }
        }
    }


    /// <summary>
    /// Shows the place-tower prompt until WavesManager is active, then the seconds left, rounded
    /// and floored at zero. A stage time of 30 with 12.4 elapsed gives 17.6, which rounds to 18.
    /// Math.Round sends halves to even, so 16.5 shows 16.
    /// </summary>
    private void UpdateStageTime()
    {
        if (_currentStage != null)
        {
            if (!WavesManager.Instance.isActive) {
                stageTimeLabel.text = Localization.instance.Get("#PLACE_TOWER");
            } else {
                stageTimeLabel.text = Math.Max(Math.Round(_currentStage.time - WavesManager.Instance.StageTime), 0) + Localization.instance.Get("#SECONDS_LEFT");
            }
        }
    }

    /// <summary>
    /// Clicks are ignored while the button image is hidden, which lasts from a positive bonus until
    /// CallWaveTweenFinished. The cooldown restarts on every accepted click, even when the call
    /// condition below fails.
    /// </summary>
    private void CallNextWave(object sender, EventArgs e)
    {
        if (callWaveButton.image.enabled)
        {
            callWaveButton.isEnabled = false;
            _nextWaveCooldownTimer = GetGlobalTime();
            if (_currentStage != null || (WavesManager.Instance.NextWaveState != null && WavesManager.Instance.CheckWaveCountLimitaionForNextWaveCall()))
            {
                _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
                _callWaveImageButton.enabled = false;
                _callWaveBonusTween.Play(false);

	            // The bonus tween starts before the call. A positive bonus replaces the button
	            // image with the amount. A provocation is recorded with the session only if
	            // another wave still follows.
	            var earlyCallBonus = WavesManager.Instance.CallNextWave();

	            if (earlyCallBonus > 0) {
                    callWaveButton.image.enabled = false;
                    _callWaveBonusTextfield.label.text = earlyCallBonus.ToString();
                    _callWaveBonusTextfield.Show(true);

                    if (WavesManager.Instance.NextWaveState != null) {
                        if (GameManager.Instance.SessionState != null)
                        {
                            GameManager.Instance.SessionState.Provocation();
                        }
                    }
	            }
            }
        }
    }

    private void CallWaveTweenFinished(object sender, EventArgs e) {
        callWaveButton.image.enabled = true;
        _callWaveBonusTextfield.Show(false);
    }

    /// <summary>
    /// This waits callWaveCooldown in scaled game time through WaitForSeconds rather than
    /// WavesManager's global play time. It enables the button only if a next wave existed when it
    /// started.
    /// </summary>
    private IEnumerator RunCallWaveCooldown()
    {
        if (WavesManager.Instance.NextWaveState != null)
        {
            yield return new WaitForSeconds(callWaveCooldown);

            callWaveButton.isEnabled = true;
            _callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
            _callWaveImageButton.enabled = true;
        }

        yield return null;
    }

    /// <summary>
    /// Passed to the timeline as a delegate, so the timeline reads the current stage time whenever
    /// it needs it.
    /// </summary>
    private float GetPlayTime() {
        return WavesManager.Instance.StageTime;
    }

    private float GetGlobalTime() {
        return WavesManager.Instance.GlobalPlayTime;
    }

    /// <summary>
    /// Each manager's handlers are removed only if that manager still exists.
    /// </summary>
    private void OnDestroy() {
        if (GameManager.Exists) {
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
        }
        if (WavesManager.Exists) {
            WavesManager.Instance.onWaveChanged -= CurrentWaveHasChanged;
            WavesManager.Instance.onStageChanged -= CurrentStageHasChanged;
        }
    }
}
