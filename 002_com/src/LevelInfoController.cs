/*
 * Drives the level details panel. Assigning a level statistic switches the panel between a
 * fixed-level layout (achievements, reward, score) and a random-mode layout (difficulty, map
 * pattern, grind reward). UpdateView then fills labels, reward numbers, stars, buttons and
 * featured achievements from that statistic. Reward amounts pass through talent modifiers, a
 * first-win bonus and a repeat-win penalty, and are floored for display. The next/prev arrows are
 * wired in Awake and reported through ArrowClick; the achievement press, hover and release
 * handlers show or hide the hint, and ShowHint places it above the button.
 */
using System;
using UnityEngine;

public class LevelInfoController : MonoBehaviour {

    /// <summary>
    /// Raised after either arrow is clicked; the argument is true for the next button and false for
    /// the previous one.
    /// </summary>
    public event Action<bool> ArrowClick;

    public UILabel title;
    public UILabel description;

    public UILabel score;

    public UISprite levelIcon;

    public IconEnemiesController enemies;

    public UIButtonWithImageController achieve1;
    public UIButtonWithImageController achieve2;

    public UILabel hintTitle;
    public UILabel hintDescription;
    public GameObject hint;

    public UISprite star1;
    public UISprite star2;
    public UISprite star3;

    public UIButtonController play;
    public UIButtonController story;
    public UIButtonController autodeck;

    public UIButtonController next;
    public UIButtonController prev;

    public GameObject achivePanel;
    public GameObject rewardPanel;
    public GameObject grindRewardPanel;
    public GameObject difficultyPanel;
    public GameObject scorePanel;
    public GameObject patternPanel;

    public UILabel difficultyLabel;

    public UISprite grindDrop;
    public UISprite drop;

    public UILabel grindExpLabel;
    public UILabel grindMoneyLabel;

    public UILabel expLabel;
    public UILabel moneyLabel;

    public UISprite patternIcon;

    /// <summary>
    /// Tint for the image and background of a featured achievement that is not yet completed;
    /// completed ones are drawn white.
    /// </summary>
    public Color disableAcheiveColor = new Color(0.2f, 0.2f, 0.2f, 1f);

    /// <summary>
    /// Set only through LevelStatistic; UpdateView and the achievement hint handlers skip their
    /// work while it is null.
    /// </summary>
    private com.fenbenix.td.model.LevelStatistic _levelStatistic;

    public com.fenbenix.td.model.LevelStatistic LevelStatistic {
        get { return _levelStatistic; }
        // The setter uses the value without a null check. Each panel is toggled only when its
        // active state differs, so SetActiveRecursively runs only on a real change.
        set {
            _levelStatistic = value;
            // Fixed (non-random) mode: random-only panels are hidden and the achievement, reward
            // and score panels are shown. The story button is enabled here, but UpdateView then
            // sets it invisible.
            if (!com.fenbenix.td.core.GameModesExpansions.IsRandom(_levelStatistic.Mode)) {
                if (difficultyPanel.active) {
                    difficultyPanel.SetActiveRecursively(false);
                }
                if (patternPanel.active) {
                    patternPanel.SetActiveRecursively(false);
                }
                if (grindRewardPanel.active) {
                    grindRewardPanel.SetActiveRecursively(false);
                }

                if (!achivePanel.active) {
                    achivePanel.SetActiveRecursively(true);
                }
                if (!rewardPanel.active) {
                    rewardPanel.SetActiveRecursively(true);
                }
                if (!scorePanel.active) {
                    scorePanel.SetActiveRecursively(true);
                }
                story.isEnabled = true;

                levelIcon.spriteName = _levelStatistic.LevelSL.sceneName;
            }
            else {
                if (!difficultyPanel.active) {
                    difficultyPanel.SetActiveRecursively(true);
                }
                if (!patternPanel.active) {
                    patternPanel.SetActiveRecursively(true);
                }
                if (!grindRewardPanel.active) {
                    grindRewardPanel.SetActiveRecursively(true);
                }

                if (achivePanel.active) {
                    achivePanel.SetActiveRecursively(false);
                }
                if (rewardPanel.active) {
                    rewardPanel.SetActiveRecursively(false);
                }
                if (scorePanel.active) {
                    scorePanel.SetActiveRecursively(false);
                }

                levelIcon.spriteName = _levelStatistic.LevelSL.sceneName;
                // Patterns are matched in pairs: Health and Health1 share one icon, and Prime and
                // Prime1 share another. Health2 and Prime2 each get their own icon. Any other
                // pattern leaves patternIcon as it was.
                switch (_levelStatistic.LevelSL.mapPattern) {
                    case com.fenbenix.td.level.MapPatterns.Health1:
                    case com.fenbenix.td.level.MapPatterns.Health: patternIcon.spriteName = "icon_big_artefact"; break;
                    case com.fenbenix.td.level.MapPatterns.Health2:
                        patternIcon.spriteName = "icon_big_raid";
                        break;
                    case com.fenbenix.td.level.MapPatterns.Prime1:
                    case com.fenbenix.td.level.MapPatterns.Prime:
                        patternIcon.spriteName = "icon_big_chud"; break;
                    case com.fenbenix.td.level.MapPatterns.Prime2:
                        patternIcon.spriteName = "icon_big_praim"; break;
                }
            }
            // Runs for both modes, after the panels are switched.
            UpdateView();
        }
    }

    /// <summary>
    /// Cuts a reward by stepPenalty percent for every full stepWin wins of this level; both values
    /// are read from GlobalPreferences. Example: target 200, stepWin 3, stepPenalty 10 and 7 wins
    /// give sk = 7 / 3 = 2, pen = 200 * 20 / 100 = 40, and a result of 160. The result never drops
    /// below zero: when pen is at least the target, the whole target is subtracted.
    /// </summary>
    private void CalcPenalty(ref float targetScore) {
        //уже выирано раз
        int stepWin = GlobalPreferences.Instance.GetValue("stepWin").ToInt();
        float stepPenalty = GlobalPreferences.Instance.GetValue("stepPenalty").ToFloat();
        int scnt = _levelStatistic.Wins;
        // Integer division: win counts below stepWin give no penalty, so a level with no wins
        // always keeps the full amount.
        int sk = scnt / stepWin;

        float pen = targetScore * (stepPenalty * sk) / 100f;
        targetScore = targetScore - (targetScore > pen ? pen : targetScore);
    }

    /// <summary>
    /// Fills the panel for the current statistic and does nothing if none has been set. The
    /// fixed-mode and random-mode branches write to different label sets, matching the panels the
    /// LevelStatistic setter shows.
    /// </summary>
    private void UpdateView() {
        if (_levelStatistic != null) {
            if (!com.fenbenix.td.core.GameModesExpansions.IsRandom(_levelStatistic.Mode)) {
                title.text = Localization.instance.Get(_levelStatistic.LevelSL.name);
                // A status above zero counts as unlocked and shows the level description.
                // Otherwise, when the prerequisite has a description, the text is looked up under
                // "#" + upper-cased key + "_" + upper-cased mode + "_UNLOCK_PREREQUISITE". The
                // literal "Empty" appears when the checked text is null or empty.
                if ((int)_levelStatistic.Status > 0) {
                    description.text = !String.IsNullOrEmpty(_levelStatistic.LevelSL.description) ? Localization.instance.Get(_levelStatistic.LevelSL.description) : "Empty";
                }
                else {
                    description.text = !String.IsNullOrEmpty(_levelStatistic.LevelSL.unlockPrerequisite.Description) ? Localization.instance.Get("#" + _levelStatistic.LevelSL.key.ToUpper() + "_" + _levelStatistic.LevelSL.mode.ToString().ToUpper() + "_UNLOCK_PREREQUISITE") : "Empty";
                }
                score.text = _levelStatistic.Score.ToString();

                // Order matters: talent modifiers scale only the base amounts, the first-win bonus
                // is added unscaled afterwards, and the penalty is applied last to the sum.
                // Example: if the talent modifier turns base 100 XP into 110 and the bonus is 50,
                // a level with no wins shows 160, since the penalty is zero at 0 wins.
                float exp = _levelStatistic.LevelSL.reward.rewardXP.baseXP;
                float money = _levelStatistic.LevelSL.reward.rewardMoney.baseMoney;

                money = BaseTalent.Instance.ModFloatType(money, com.fenbenix.td.core.TalentsNameTypes.IncreaseSilverBonus, 0);
                exp = BaseTalent.Instance.ModFloatType(exp, com.fenbenix.td.core.TalentsNameTypes.IncreaseExpBonus, 0);

                //бонус за первое прохождение уровня
                if (_levelStatistic.Wins == 0) {
                    exp += _levelStatistic.LevelSL.reward.rewardXP.bonus;
                    money += _levelStatistic.LevelSL.reward.rewardMoney.bonus;
                }

                //рассчитать по формуле штрафы уменьшения награды за множественные прохождения уровня
                CalcPenalty(ref exp);
                CalcPenalty(ref money);

                // Values are floored, so 159.9 shows as 159.
                expLabel.text = Mathf.FloorToInt(exp).ToString();
                moneyLabel.text = Mathf.FloorToInt(money).ToString();

                //дроп
                if (_levelStatistic.Wins == 0) {
                    // While the level has no wins, the drop sprite appears when the reward has any
                    // cards or a drop group above zero. After any win it is hidden.
                    if ((_levelStatistic.LevelSL.reward.rewardCards != null && _levelStatistic.LevelSL.reward.rewardCards.Length > 0) ||
                        (_levelStatistic.LevelSL.reward.rewardDrop != null && _levelStatistic.LevelSL.reward.rewardDrop.rg > 0)) {
                        drop.enabled = true;
                        drop.spriteName = "card_deck_big";
                        drop.MakePixelPerfect();
                    }
                    else {
                        drop.enabled = false;
                    }
                }
                else {
                    drop.enabled = false;
                }

                // The reward label containers shift with PositionMover: MoveBack while the drop
                // sprite is shown, Move while it is hidden.
                if (drop.enabled) {
                    expLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                    moneyLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                }
                else {
                    expLabel.transform.parent.GetComponent<PositionMover>().Move();
                    moneyLabel.transform.parent.GetComponent<PositionMover>().Move();
                }

                // Play and autodeck are available only for a level with status above zero;
                // autodeck also needs an autodeck set on the level.
                play.isEnabled = _levelStatistic.Status > 0;
                enemies.Icons = _levelStatistic.LevelSL.uniqueWaveIcons;
                // Stars counts the filled stars: 2 lights star1 and star2 and leaves star3 on the
                // inactive sprite.
                star1.spriteName = (_levelStatistic.Stars >= 1) ? "star_big" : "star_big_deactive";
                star2.spriteName = (_levelStatistic.Stars >= 2) ? "star_big" : "star_big_deactive";
                star3.spriteName = (_levelStatistic.Stars >= 3) ? "star_big" : "star_big_deactive";

                autodeck.isVisible = _levelStatistic.LevelSL.autodeck != null && _levelStatistic.Status > 0;

                story.isVisible = false;

                // Only the first two entries of featuredAchieves are used, each looked up by key
                // in the profile's Achieves.
                if (_levelStatistic.LevelSL.featuredAchieves != null && _levelStatistic.LevelSL.featuredAchieves.Length > 0) {
                    com.fenbenix.td.model.Achieve achieve = ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[0]];
                    achieve1.isVisible = true;
                    achieve1.image.spriteName = achieve.Params.AchieveSL.icon;
                    achieve1.background.spriteName = achieve.Params.BackgroundSpriteKey;

                    if (achieve.Completed) {
                        achieve1.image.color = Color.white;
                        achieve1.background.color = Color.white;
                    }
                    else {
                        achieve1.image.color = disableAcheiveColor;
                        achieve1.background.color = disableAcheiveColor;
                    }

                    // With two achievements both buttons show and achieve1 gets the MoveBack
                    // message. With one, achieve2 is hidden and achieve1 gets Move, so the first
                    // button's position depends on how many are shown.
                    if (_levelStatistic.LevelSL.featuredAchieves.Length > 1) {
                        achieve = ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[1]];
                        achieve2.isVisible = true;
                        achieve1.SendMessage("MoveBack");

                        achieve2.image.spriteName = achieve.Params.AchieveSL.icon;
                        achieve2.background.spriteName = achieve.Params.BackgroundSpriteKey;

                        if (achieve.Completed) {
                            achieve2.image.color = Color.white;
                            achieve2.background.color = Color.white;
                        }
                        else {
                            achieve2.image.color = disableAcheiveColor;
                            achieve2.background.color = disableAcheiveColor;
                        }
                    }
                    else {
                        achieve2.isVisible = false;
                        achieve1.SendMessage("Move");
                    }
                }
                else {
                    achieve1.isVisible = achieve2.isVisible = false;
                }
            }
            else {
                // Random mode: play is always enabled, autodeck and story are hidden, and the
                // difficulty label is localized from "#" + the upper-cased mode name.
                title.text = Localization.instance.Get(_levelStatistic.LevelSL.name);
                description.text = Localization.instance.Get(_levelStatistic.LevelSL.description);

                play.isEnabled = true;
                enemies.Icons = _levelStatistic.LevelSL.uniqueWaveIcons;

                autodeck.IsVisible = false;
                story.IsVisible = false;

                difficultyLabel.text = Localization.instance.Get("#" + _levelStatistic.Mode.ToString().ToUpper());

                // Grind rewards show talent-modified base XP and money, with no first-win bonus
                // and no repeat-win penalty. When reward is null, the grind labels and grindDrop
                // keep their previous state.
                if (_levelStatistic.LevelSL.reward != null) {
                    float exp = _levelStatistic.LevelSL.reward.rewardXP.baseXP;
                    exp = BaseTalent.Instance.ModFloatType(exp, com.fenbenix.td.core.TalentsNameTypes.IncreaseExpBonus, 0);
                    grindExpLabel.text = Mathf.FloorToInt(exp).ToString();

                    float money = _levelStatistic.LevelSL.reward.rewardMoney.baseMoney;
                    money = BaseTalent.Instance.ModFloatType(money, com.fenbenix.td.core.TalentsNameTypes.IncreaseSilverBonus, 0);
                    grindMoneyLabel.text = Mathf.FloorToInt(money).ToString();

                    // While the level has no wins, grindDrop is enabled. Its sprite is chosen only
                    // when a drop group above zero is set, from the loot kind ResourceManager
                    // reports for that group, one chest sprite per kind.
                    if (_levelStatistic.Wins == 0) {
                        grindDrop.enabled = true;

                        if (_levelStatistic.LevelSL.reward.rewardDrop != null && _levelStatistic.LevelSL.reward.rewardDrop.rg > 0) {
                            com.fenbenix.td.core.LootKinds rk = ResourceManager.Instance.RandomGroups.GetKind(_levelStatistic.LevelSL.reward.rewardDrop.rg);
                            switch (rk) {
                                case com.fenbenix.td.core.LootKinds.Light:
                                    grindDrop.spriteName = "chest_small_01";
                                    break;
                                case com.fenbenix.td.core.LootKinds.Medium:
                                    grindDrop.spriteName = "chest_small_02";
                                    break;
                                case com.fenbenix.td.core.LootKinds.Large:
                                    grindDrop.spriteName = "chest_small_03";
                                    break;
                                case com.fenbenix.td.core.LootKinds.XLarge:
                                    grindDrop.spriteName = "chest_small_04";
                                    break;
                                case com.fenbenix.td.core.LootKinds.XXLarge:
                                    grindDrop.spriteName = "chest_small_05";
                                    break;
                            }
                            grindDrop.MakePixelPerfect();
                        }
                    }
                    else {
                        grindDrop.enabled = false;
                    }
                }

                // Same label shifting as in fixed mode, driven by grindDrop.
                if (grindDrop.enabled) {
                    grindExpLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                    grindMoneyLabel.transform.parent.GetComponent<PositionMover>().MoveBack();
                }
                else {
                    grindExpLabel.transform.parent.GetComponent<PositionMover>().Move();
                    grindMoneyLabel.transform.parent.GetComponent<PositionMover>().Move();
                }

            }
        }
    }

    /// <summary>
    /// Both arrows share one handler, which tells them apart by the sender. The hint starts hidden.
    /// </summary>
    private void Awake() {
        next.Click += new EventHandler(HandleArrowClick);
        prev.Click += new EventHandler(HandleArrowClick);

        HideHint();
    }

    /// <summary>
    /// The sender is cast to UIButtonController. If that button carries a UITweenContainer, it is
    /// played with false before the event is raised.
    /// </summary>
    private void HandleArrowClick(object sender, EventArgs e) {
        UIButtonController b = sender as UIButtonController;

        UITweenContainer tc = b.GetComponent<UITweenContainer>();
        if (tc != null) {
            tc.Play(false);
        }

        if (ArrowClick != null)
            ArrowClick(b == next);
    }

    /// <summary>
    /// Shows the hint over the first achievement button. If data is available, the title is cleared
    /// and the description becomes the first featured achievement's description followed by its
    /// reward string. The hint is shown even when no achievement data is available.
    /// </summary>
    private void Achieve1Press() {
        ShowHint(achieve1);

        if (_levelStatistic != null && _levelStatistic.LevelSL.featuredAchieves != null && _levelStatistic.LevelSL.featuredAchieves.Length > 0) {
            com.fenbenix.td.model.Achieve ach1 = ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[0]];

            hintTitle.text = String.Empty;
            hintDescription.text = ach1.Params.Description + ach1.Params.RewardString;
        }
    }

    /// <summary>
    /// Same as Achieve1Press for the second featured achievement, which needs at least two entries.
    /// </summary>
    private void Achieve2Press() {
        ShowHint(achieve2);

        if (_levelStatistic != null && _levelStatistic.LevelSL.featuredAchieves != null && _levelStatistic.LevelSL.featuredAchieves.Length > 1) {
            com.fenbenix.td.model.Achieve ach2 = ProfileManager.Instance.Profile.Achieves[_levelStatistic.LevelSL.featuredAchieves[1]];

            hintTitle.text = String.Empty;
            hintDescription.text = ach2.Params.Description + ach2.Params.RewardString;
        }
    }

    private void AchieveRelease() {
        HideHint();
    }

    /// <summary>
    /// Places the hint at the button's local position, raised by half its background's height while
    /// keeping the hint's own z, then enables every widget under it. HideHint disables the same
    /// widgets, so the hint object itself stays active while hidden.
    /// </summary>
    private void ShowHint(UIButtonController button) {
        Vector3 p = button.transform.localPosition;
        p.y += button.background.transform.localScale.y / 2;
        p.z = hint.transform.localPosition.z;
        hint.transform.localPosition = p;

        foreach (UIWidget widget in hint.GetComponentsInChildren<UIWidget>()) {
            widget.enabled = true;
        }
    }

    private void HideHint() {
        foreach (UIWidget widget in hint.GetComponentsInChildren<UIWidget>()) {
            widget.enabled = false;
        }
    }

    /// <summary>
    /// Hovering acts like pressing: the hint shows on pointer over and hides on pointer out through
    /// AchieveRelease.
    /// </summary>
    private void Achieve1Over() {
        Achieve1Press();
    }

    private void Achieve2Over() {
        Achieve2Press();
    }

    private void AchieveOut() {
        AchieveRelease();
    }
}
