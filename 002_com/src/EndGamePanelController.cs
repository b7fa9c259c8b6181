/*
 * Drives the victory screen shown after a level. OnActivated reads the SessionReward and the
 * current level modifiers, resets every counter and sets their targets, and Update then animates
 * them frame by frame. Update first runs a lives phase: it fills the star bar and counts silver
 * and experience up to their life-bonus totals. After a 30-frame pause it runs a gold-modifier
 * phase that counts silver and experience on to the session totals. The two achievement slots, the
 * friend score comparison and the hint popup are filled from the profile, and Next and Replay
 * first go through the reward panel while the profile's buffer collection is non-empty.
 */
using System;
using System.Security.Authentication;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;

public class EndGamePanelController : UIPanelController
{
	public SessionRewardPanelController rewardPanel;

	public UIButtonWithImageController achieve1;
	public UIButtonWithImageController achieve2;
	public UILabel hintDescription;
	public UILabel hintTitle;
	public GameObject hint;

	public ShareSocialController shareSocialController;
	
	public UILabel primeLabel;
	public UILabel healthLabel;
	public UILabel coinsLabel;
	public UILabel expLabel;
	public UILabel scoreLabel;
	
	public UISlider pbar;
	public UISprite star1;
	public UISprite star2;
	public UISprite star3;
	public UIFXComponent star1FX;
	public UIFXComponent star2FX;
	public UIFXComponent star3FX;
	
	// Versus
	public UILabel friendVersusLabel;
	
	public GameObject friend1Sprite;
	public UITexture friend1Texture;
	public UILabel friend1ScoreLabel;
	public UILabel friend1PlaceLabel;
	public UILabel friend1NameLabel;
	public UISprite friend1MineSprite;
	
	public GameObject friend2Sprite;
	public UITexture friend2Texture;
	public UILabel friend2ScoreLabel;
	public UILabel friend2PlaceLabel;
	public UILabel friend2NameLabel;
	public UISprite friend2MineSprite;
	
	public GameObject friendSingleSprite;
	public UITexture friendSingleTexture;
	public UILabel friendSingleScoreLabel;
	public UILabel friendSinglePlaceLabel;
	public UILabel friendSingleNameLabel;
	public UISprite friendSingleMineSprite;

	public UILabel newHighScoreLabel;
	public UILabel lvlupLabel;

    public UILabel titleLabel;
    public UILabel titleLabelShadow;
	
	// Score animation;
	private int healthValueLive; // base value
	/// <summary>
	/// Each counter keeps three values: Current adds up fractional per-frame growth, Live is its
	/// rounded whole number shown on the label, and Target is where counting stops.
	/// </summary>
	private float healthValueCurrent; // base value
	private float healthValueTarget;
	/// <summary>
	/// Peak enlargement of an animating label, as a multiple of its normal scale; with
	/// fontNormalScale at 27 the cap is 40.5.
	/// </summary>
	private float animScaleFactor = 1.5f;
	private Vector3 healthScaleOld;
	
	private int primeValueLive; // base value
	private float primeValueCurrent; // base value
	private float primeValueTarget;
	private Vector3 primeScaleOld;
	
	private int expValueLive; // base value
	private float expValueCurrent; // base value
	private float expValueTarget;
	
	private int coinsValueLive;
	private float coinsValueCurrent; // base value
	private float coinsValueTarget;
	
	/// <summary>
	/// Set to 27 in OnActivated; the resting scale the silver and experience labels shrink back to.
	/// </summary>
	private float fontNormalScale;
	/// <summary>
	/// Counted in frames, not seconds, because Update decrements it once per frame. It goes
	/// negative while idle, which lets silver and experience count during the lives phase.
	/// </summary>
	private int delay = 0;

	private string deactiveSpriteName = "star_deactiv";
	private string activeSpriteName = "star";

	/// <summary>
	/// Values the experience and silver counters count up to in the current phase: the life-bonus
	/// totals during the lives phase, then the session totals during the gold phase.
	/// </summary>
	private float expLimit = 0f;
	private float coinsLimit = 0f;

	/// <summary>
	/// Base values are the rewards before any life bonus; the live values add SessionReward's life
	/// bonuses on top of them.
	/// </summary>
	private float baseMoney = 0f;
	private float baseExpa = 0f;
	private float liveMoney = 0f;
	private float liveExpa = 0f;

	/// <summary>
	/// Current label scales. Each counter step adds 6, each frame removes 1 down to
	/// fontNormalScale, and the result is capped at animScaleFactor times fontNormalScale.
	/// </summary>
	private float silverScale = 54f;
	private float expScale = 54f;

	public Color disabledAchieveColorTint = new Color(0.2f, 0.2f, 0.2f, 1f);
	public SessionReward SessionReward
	{
		get; set;
	}
	
	/// <summary>
	/// Rates are units per second, multiplied by Time.deltaTime. expCalc and coinCalc default to
	/// 50, and the running phase overwrites them so silver and experience finish together with that
	/// phase.
	/// </summary>
	public override void Update()
	{
		// Values
		float expSpeed = 10f;
		float coinSpeed = 100f;
		float expCalc = 50f;
		float coinCalc = 50f;
		
		// Lives phase, running while the health count is below the lives modifier. The divisor
		// healthValueTarget is positive here because Live starts at 0.
		if (healthValueLive < healthValueTarget) 
		{
			healthValueCurrent += expSpeed * Time.deltaTime;
			
			PositionPBar(healthValueCurrent);
			
			if (Math.Round(healthValueCurrent) > healthValueLive) 
			{
				healthValueLive = (int)Math.Round(healthValueCurrent);
				healthLabel.text = healthValueLive + "";
				// The label shrinks from 1.5 times to normal size as the count nears its target,
				// by the factor 1 + 0.5 * (1 - live/target); with target 20 and live 10 it is at
				// 1.25 times.
				healthLabel.cachedTransform.localScale = new Vector3(healthScaleOld.x * (1 + (animScaleFactor - 1) * (1f - (float)healthValueLive/(float)healthValueTarget)), healthScaleOld.y * (1 + (animScaleFactor - 1) * (1f - (float)healthValueLive/(float)healthValueTarget)), 1f);
			
				// Stars light at 1, 10 and 20 lives. The sprite-name check fires each effect once,
				// and OnStartActivating dims the stars again for the next activation.
				if (healthValueLive >= 1 && star1.spriteName != activeSpriteName) 
				{
					star1.spriteName = activeSpriteName;
					star1.MakePixelPerfect();
					star1FX.OnAction();
				}
				if (healthValueLive >= 10 && star2.spriteName != activeSpriteName) 
				{
					star2.spriteName = activeSpriteName;
					star2.MakePixelPerfect();
					star2FX.OnAction();
				}
				if (healthValueLive >= 20 && star3.spriteName != activeSpriteName) 
				{
					star3.spriteName = activeSpriteName;
					star3.MakePixelPerfect();
					star3FX.OnAction();
				}
			
				// End of the lives phase: snap the label and bar to the exact target, start the
				// 30-frame pause and pop both reward labels to full size.
				if (healthValueLive >= healthValueTarget) 
				{
					healthLabel.text = healthValueTarget + "";
					healthLabel.cachedTransform.localScale = healthScaleOld;
					PositionPBar(healthValueTarget);
					delay = 30;
					expScale = animScaleFactor * fontNormalScale;
					silverScale = animScaleFactor * fontNormalScale;
				}
			}
			
			// case when prizes for exp can be less than for life or other way
			coinsLimit = liveMoney;
			expLimit = liveExpa;
			// Rates let silver and experience cover their life bonus in the time the lives phase
			// takes. A 40 experience bonus over 20 lives at 10 per second gives expCalc 20, which
			// reaches the bonus in the same 2 seconds.
			expCalc = (liveExpa - baseExpa) / healthValueTarget * expSpeed;
			coinCalc = (liveMoney - baseMoney) / healthValueTarget * expSpeed;
		}
		else if (primeValueLive < primeValueTarget && delay <= 0)
		{
			// Gold phase. It starts only after the lives phase and once the pause has run out, and
			// counts at 100 per second toward the gold modifier.
			primeValueCurrent += coinSpeed * Time.deltaTime;
			
			
			if (Math.Round(primeValueCurrent) > primeValueLive) 
			{
				primeValueLive = (int)Math.Round(primeValueCurrent);
				primeLabel.text = primeValueLive + "";
				primeLabel.cachedTransform.localScale = new Vector3(primeScaleOld.x * (1 + (animScaleFactor - 1) * (1f - (float)primeValueLive/(float)primeValueTarget)), primeScaleOld.y * (1 + (animScaleFactor - 1) * (1f - (float)primeValueLive/(float)primeValueTarget)), 1f);
				
				if (primeValueLive >= primeValueTarget) 
				{
					primeLabel.text = primeValueTarget + "";
					primeLabel.cachedTransform.localScale = primeScaleOld;
				}
			}
			// case when prizes for exp can be less than for life or other way
			coinsLimit = coinsValueTarget;
			expLimit = expValueTarget;
			// Rates cover the rest, from the life totals to the session totals, over the gold
			// phase. For example, 25 more silver across a modifier of 50 at 100 per second gives
			// coinCalc 50, so both end after half a second.
			expCalc = (expLimit - liveExpa) / primeValueTarget * coinSpeed;
			coinCalc = (coinsLimit - liveMoney) / primeValueTarget * coinSpeed;
		}
		
		
		// Decremented every frame whichever phase runs, so the pause set at the end of the lives
		// phase lasts 30 frames.
		delay--;
		
		// Silver counter, rising toward the current phase's limit; each whole-unit step bumps the
		// label scale by 6 to make it pulse.
		if (coinsValueLive < coinsLimit && delay <= 0)
		{
			
			coinsValueCurrent += coinCalc * Time.deltaTime;
			
			
			if (Math.Round(coinsValueCurrent) > coinsValueLive) 
			{
				coinsValueLive = (int)Math.Round(coinsValueCurrent);
				coinsLabel.text = coinsValueLive + "";
				silverScale += 6;
				
				if (coinsValueLive >= coinsLimit) 
				{
					coinsLabel.text = coinsLimit.ToString();
				}
			}
			
		}
		
		// Experience counter; it works like the silver counter, using expCalc and expLimit.
		if (expValueLive < expLimit && delay <= 0)
		{

			expValueCurrent += expCalc * Time.deltaTime;
			
			if (Math.Round(expValueCurrent) > expValueLive) 
			{
				expValueLive = (int)Math.Round(expValueCurrent);
				expLabel.text = expValueLive + "";
				expScale += 6;
				
				if (expValueLive >= expLimit) 
				{
					expLabel.text = expLimit.ToString();
				}
			}
		}

		// Pulses shrink by one unit per frame back to the resting scale, then are capped at 1.5
		// times it, so quick steps cannot grow a label past 40.5.
		if (silverScale > fontNormalScale)
			silverScale -= 1;
		else
			silverScale = fontNormalScale;

		if (expScale > fontNormalScale)
			expScale -= 1;
		else
			expScale = fontNormalScale;

		if (silverScale > animScaleFactor * fontNormalScale)
			silverScale = animScaleFactor * fontNormalScale;

		if (expScale > animScaleFactor * fontNormalScale)
			expScale = animScaleFactor * fontNormalScale;

		ExpLabelSize = expScale;
		SilverLabelSize = silverScale;
	}
	
	
	
	
	/// <summary>
	/// Starts with no pause and zero limits, so the silver and experience counters stay still until
	/// a phase sets their limits.
	/// </summary>
	public override void Awake()
	{
		delay = 0;
		expLimit = 0;
		coinsLimit = 0;
	}
	
	/// <summary>
	/// Hides the hint and dims all three stars so that Update can light them again as the health
	/// count passes each threshold.
	/// </summary>
	protected override void OnStartActivating()
	{
		HideHint();
		
		star1.spriteName = deactiveSpriteName;
		star2.spriteName = deactiveSpriteName;
		star3.spriteName = deactiveSpriteName;
		star1.MakePixelPerfect();
		star2.MakePixelPerfect();
		star3.MakePixelPerfect();
	}
	
	protected override void OnActivated()
	{
		if (null != titleLabel)
        {
            titleLabel.text = Localization.instance.Get("#VICTORY") + "!";
            titleLabelShadow.text = Localization.instance.Get("#VICTORY") + "!";
        }

        AudioManager.Instance.PlayEvent(new GameEntitySFXSL("sfx_win", false, 0, 0.6f, false), null);
		
		// Medal
		LevelManager.Instance.CurrentLevelMedal = SessionReward.Stars;
		
		// Achieves
		Achieve achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 0);
		if (achieve != null) 
		{
			achieve1.isVisible = true;
			achieve1.image.spriteName = achieve.Params.AchieveSL.icon;
			achieve1.background.spriteName = achieve.Params.BackgroundSpriteKey;
			if (achieve.Completed) 
			{
				achieve1.image.color = Color.white;
				achieve1.background.color = Color.white;
			} 
			else 
			{
				achieve1.image.color = disabledAchieveColorTint;
				achieve1.background.color = disabledAchieveColorTint;
			}
		} 
		else 
		{
			achieve1.isVisible = false;
		}
		
		achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 1);
		if (achieve != null) 
		{
			achieve2.isVisible = true;
			achieve2.image.spriteName = achieve.Params.AchieveSL.icon;
			achieve2.background.spriteName = achieve.Params.BackgroundSpriteKey;
			if (achieve.Completed) 
			{
				achieve2.image.color = Color.white;
				achieve2.background.color = Color.white;
			} 
			else 
			{
				achieve2.image.color = disabledAchieveColorTint;
				achieve2.background.color = disabledAchieveColorTint;
			}
		} 
		else 
		{
			achieve2.isVisible = false;
		}

		// The lives and gold modifier values of the running level become the targets of the two
		// counting phases.
		float livesMod = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Lives).modValue;
		float moneyMod = GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue;

		// SessionReward must be set before activation; its base and life values give the starting
		// points and the lives-phase limits.
		baseExpa = SessionReward.BaseExp;
		baseMoney = SessionReward.BaseSilver;
		liveExpa = baseExpa + SessionReward.LifeExp;
		liveMoney = baseMoney + SessionReward.LifeSilver;
		
		healthLabel.text = "0";
		primeLabel.text = "0";
		healthValueCurrent = 0;
		healthValueLive = 0;
		primeValueCurrent = 0;
		primeValueLive = 0;
		
		this.PositionPBar(0);
		
		// With no lives modifier the target is set to 0 and the lives phase is
		// skipped; the zero scale is only restored if the phase finishes.
		if(livesMod > 0)
		{
			// The label starts at 1.5 times its saved scale and shrinks back as the count
			// approaches livesMod.
			healthScaleOld = healthLabel.cachedTransform.localScale;
			healthLabel.cachedTransform.localScale = new Vector3(healthScaleOld.x * animScaleFactor, healthScaleOld.y * animScaleFactor, 1);
			healthValueTarget = livesMod;
		}
		else 
		{
			healthScaleOld = new Vector3(0, 0, 0);
			healthValueTarget = 0;
		}
		if(moneyMod > 0)
		{
			primeScaleOld = primeLabel.cachedTransform.localScale;
			primeValueTarget = moneyMod;
		} 
		else 
		{
			primeScaleOld = new Vector3(0, 0, 0);
			primeValueTarget = 0;
		}
		
		// Silver and experience counters start from their base rewards rather than zero.
		coinsLabel.text = baseMoney.ToString();
		coinsValueCurrent = baseMoney;
		coinsValueLive = (int)baseMoney;
		coinsLabel.MakePixelPerfect();
		
		// With a positive total, a label starts at the 40.5 cap. Otherwise silverScale or expScale
		// keeps its current value, and the size setter leaves the scale alone when that value is
		// above the cap.
		fontNormalScale = 27f;
		if (SessionReward.TotalSilver > 0)
		{
			silverScale = animScaleFactor * fontNormalScale;
		}
		
		SilverLabelSize = silverScale;
		
		coinsValueTarget = SessionReward.TotalSilver;
		expLabel.text = baseExpa.ToString();
		expValueCurrent = baseExpa;
		expValueLive = (int)baseExpa;
		expLabel.MakePixelPerfect();
		
		if(SessionReward.TotalExp > 0)
		{
			expScale = animScaleFactor * fontNormalScale;
		}
		
		ExpLabelSize = expScale;
		
		expValueTarget = SessionReward.TotalExp;

		newHighScoreLabel.enabled = SessionReward.NewHighScore;
		scoreLabel.text = SessionReward.TotalScore.ToString();

		// Finishing this level key sets the saved panel state to the credits panel.
		if (LevelManager.Instance.CurrentLevelKey == "Boss06")
		{
			LevelManager.Instance.SavePanelState = "CreditsPanel";
		}


		lvlupLabel.enabled = SessionReward.LevelUp;
		
		// Unlock UI Camera (may have been locked by tweener previously
		GUIUtils.LockUICamera(false);
		
		this.ShowPlayerVSPlayer();
	}
	
	private void ShowFriends(bool show1, bool show2, bool show3) 
	{
		friend1Texture.enabled = show1;
		friend1Sprite.SetActiveRecursively(show1);
		
		friend2Texture.enabled = show2;
		friend2Sprite.SetActiveRecursively(show2);
		
		friendSingleTexture.enabled = show3;
		friendSingleSprite.SetActiveRecursively(show3);
		
		friendVersusLabel.enabled = show1;
	}
	
	public void ShowPlayerVSPlayer() 
	{
		// Friend leaderboard entries for this level and mode. A second entry with score 0 is
		// dropped, so the panel shows one card instead of a comparison.
		var fscore = ProfileManager.Instance.Profile.GetFriendLeaderboardInStoryLevel(LevelManager.Instance.CurrentLevelKey, LevelManager.Instance.CurrentMode, 2);
		
		if (fscore.Length == 2 && fscore[1].score == 0)
		{
			Array.Resize(ref fscore, 1);
		}
		
		// One entry fills the single card, and two entries fill the versus pair and show the
		// versus label. Any other count hides all friend slots.
		if (fscore.Length == 1)
		{
			PlayerScorePosition entry = fscore[0];
			
			ShowFriends(false, false, true);
			
			friendSingleNameLabel.text = entry.name;
			friendSinglePlaceLabel.text = entry.position.ToString();
			friendSingleScoreLabel.text = entry.score.ToString();
			friendSingleTexture.material = ResourceManager.Instance.GetAvatarMaterial(entry.id, entry.avatarURL);
			
			friendSingleTexture.enabled = true;
			friendSingleScoreLabel.enabled = true;
			friendSingleMineSprite.enabled = true;
		}
		else if (fscore.Length == 2) 
		{
			ShowFriends(true, true, false);
			
			PlayerScorePosition entry = fscore[0];
			
			friend1NameLabel.text = entry.name;
			friend1PlaceLabel.text = entry.position.ToString();
			friend1ScoreLabel.text = entry.score.ToString();
			friend1Texture.material = ResourceManager.Instance.GetAvatarMaterial(entry.id, entry.avatarURL);
			friend1Texture.enabled = true;
			friend1ScoreLabel.enabled = true;
			
			// The mine marker shows on whichever card belongs to the current profile.
			if (entry.id == ProfileManager.Instance.Profile.Id)
			{
				friend1MineSprite.enabled = true;
			}
			else
			{
				friend1MineSprite.enabled = false;
			}
			
			entry = fscore[1];
			
			friend2NameLabel.text = entry.name;
			friend2PlaceLabel.text = entry.position.ToString();
			friend2ScoreLabel.text = entry.score.ToString();
			friend2Texture.material = ResourceManager.Instance.GetAvatarMaterial(entry.id, entry.avatarURL);
			friend2Texture.enabled = true;
			friend2ScoreLabel.enabled = true;
			
			if (entry.id == ProfileManager.Instance.Profile.Id)
			{
				friend2MineSprite.enabled = true;
			}
			else
			{
				friend2MineSprite.enabled = false;
			}
		}
		else
		{
			ShowFriends(false, false, false);
			
		}
	}
	
	/// <summary>
	/// The bar is full at 20, the same count that lights the third star; a value of 10 fills it
	/// halfway.
	/// </summary>
	private void PositionPBar(float val) 
	{
		this.pbar.sliderValue = (float)val/20;
	}
	
	/// <summary>
	/// Hint text comes from achievement slot 0 of the current level. OnActivated shows this button
	/// only when that achievement exists.
	/// </summary>
	public void OnAchieve1Press()
	{
		ShowHint(achieve1);
		Achieve achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 0);
		hintTitle.text = string.Empty;
		hintDescription.text = achieve.Params.Description + achieve.Params.RewardString;
	}
	
	public void OnAchieve2Press()
	{
		ShowHint(achieve2);
		Achieve achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 1);
		hintTitle.text = string.Empty;
		hintDescription.text = achieve.Params.Description + achieve.Params.RewardString;
	}
	
	/// <summary>
	/// Hovering shows the same hint as pressing.
	/// </summary>
	public void OnAchieve1Over()
	{
		OnAchieve1Press();
	}
	
	public void OnAchieve2Over()
	{
		OnAchieve2Press();
	}
	
	public void OnAchieveOut()
	{
		HideHint();
	}
	
	/// <summary>
	/// Places the hint below the button, lower by half the background's height plus 10, and keeps
	/// the hint's own depth. It then enables every widget under the hint; HideHint disables the
	/// same widgets.
	/// </summary>
	public void ShowHint(UIButtonController button) {
		Vector3 pos = button.transform.localPosition;
		pos.y -= button.background.transform.localScale.y/2 + 10;
		pos.z = hint.transform.localPosition.z;
		this.hint.transform.localPosition = pos;
		UIWidget[] widgets = this.hint.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget widget in widgets) 
		{
			widget.enabled = true;
		}
	}
	
	public void HideHint() {
		UIWidget[] widgets = this.hint.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget widget in widgets) 
		{
			widget.enabled = false;
		}
	}

	/// <summary>
	/// Builds the share message from the localized level name and the score shown on the panel.
	/// </summary>
	public void OnFBButton()
	{
        shareSocialController.iconId = "pwd";
        shareSocialController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_MAP_RECORD"), Localization.instance.Get(LevelManager.Instance.CurrentLevelKey), scoreLabel.text);
	}
	
	/// <summary>
	/// While reward items wait in the buffer, the reward panel is shown first with this method as
	/// its continue action, so coming back repeats the check. Once the buffer is empty, the game
	/// stops, exits and starts the comics.
	/// </summary>
	public void OnNextButton()
	{
		if (ProfileManager.Instance.Profile.BufferCollection.Count > 0)
		{
			rewardPanel.SetContinueAction(OnNextButton);
			Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
		}
		else
		{
			GameManager.Instance.SetState(GameStates.Stop, EventArgs.Empty);
			GameManager.Instance.SetState(GameStates.Exit, EventArgs.Empty);
			LevelManager.Instance.StartComics(string.Empty);
		}
	}
	
	public void OnLoginButton()
	{
	}
	
	/// <summary>
	/// Goes through the reward panel the same way as OnNextButton, then ends by resetting the game
	/// state.
	/// </summary>
	public void OnReplayButton()
	{
		if (ProfileManager.Instance.Profile.BufferCollection.Count > 0)
		{
			rewardPanel.SetContinueAction(OnReplayButton);
			Manager.StartSetCurrentPanel(rewardPanel.gameObject.name);
		}
		else
		{
			GameManager.Instance.SetState(GameStates.Reset, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Values above the 40.5 cap leave the scale unchanged, but the position is reset on every set.
	/// </summary>
	float ExpLabelSize
	{
		set
		{
			if (value <= animScaleFactor * fontNormalScale)
				expLabel.transform.localScale = new Vector3(value, value, 1);
			expLabel.transform.localPosition = new Vector3(-239f, -10.5f, 0);
		}
	}
	
	float SilverLabelSize
	{
		set
		{
			if (value <= animScaleFactor * fontNormalScale)
				coinsLabel.transform.localScale = new Vector3(value, value, 1);
			coinsLabel.transform.localPosition = new Vector3(-97f, -10.5f, -2);
		}
	}
}
