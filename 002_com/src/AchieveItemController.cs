/*
 * Fills one achievement row from a model Achieve and switches it between its earned and unearned
 * look. InitWithAchievment sets the icon, background, texts, up to two reward slots and the share
 * button text, hides the level caption, and then calls Reload. Reload can be called again later to
 * flip only the earned state. The Level and StringLevel setters are meant to run after
 * InitWithAchievment: it hides the level caption that Level turns back on, and it saves the plain
 * title that StringLevel builds on.
 */
using UnityEngine;

public class AchieveItemController : MonoBehaviour
{

    public UISlicedSprite bg_inactive;
    public UISlicedSprite bg_active;
    public UISprite sprite;
    public UISprite bg;
    public UILabel descr;
    public UILabel title;
    public UILabel level;
    public UILabel levelTitle;
    public UISlicedSprite levelLine;
    public UISlicedSprite unTint;
    public UISlicedSprite label_border;
    public ShareSocialController shareSocialButtonController;
    public UISprite valueSprite1;
    public UISprite valueSprite2;
    public UILabel valueLabel1;
    public UILabel valueLabel2;

    string titleStr = string.Empty;

    public string Level
    {
        get { return _level.ToString(); }
        set
        {
            // int.Parse throws on text that isn't a whole number. When the lookup finds no
            // Normal-mode level, the caption becomes a placeholder; for example "7" gives "7.
            // ?????".
            _level = int.Parse(value);
            levelTitle.enabled = true;
            levelLine.enabled = true;

            com.fenbenix.td.level.LevelSL level = ResourceManager.Instance.Levels.GetLevelWithIndex(_level, com.fenbenix.td.core.GameModes.Normal);
            if(level != null){
                levelTitle.text = Localization.instance.Get(level.name);
            }
            else{
                levelTitle.text = string.Format("{0}. ?????",_level);
            }
        }
    }

    public string StringLevel
    {
        set
        {
            // The title is rebuilt from the saved titleStr each time, so setting this twice does
            // not stack suffixes. For example, the title "Foo" and the value "3" give "Foo
            // [999999](3)".
            title.text = titleStr  + " [999999]" + "(" + value + ")";
        }
    }

    int _level = 1;
    /// <summary>
    /// The tint equals Color.white, so the sprite colour is the same in both states; the look
    /// changes through unTint and the two backgrounds.
    /// </summary>
    private Color disabledAchieveColorTint = new Color(1, 1, 1, 1);

    public void InitWithAchievment(com.fenbenix.td.model.Achieve achieve, bool gained)
    {
        sprite.spriteName = achieve.Params.AchieveSL.icon;
        bg.spriteName = achieve.Params.BackgroundSpriteKey;
        descr.text = achieve.Params.Description;

        // The plain title is kept in titleStr so StringLevel can append to it later.
        titleStr = title.text = achieve.Params.Title;

        // Both reward slots start hidden and are filled in a fixed order: XP, then gold, then
        // silver. Each non-zero reward takes slot 1 if it is free, otherwise slot 2. For example,
        // XP 0, gold 50 and silver 20 put gold in slot 1 and silver in slot 2.
        valueLabel1.enabled = valueLabel2.enabled = false;
        valueSprite1.enabled = valueSprite2.enabled = false;

        var achiveRewardData = achieve.Params.AchieveSL;

        if (achiveRewardData.rewardXP != 0)
        {
            valueLabel1.enabled = valueSprite1.enabled = true;
            valueLabel1.text = achiveRewardData.rewardXP.ToString();
            valueSprite1.spriteName = "exp_small";
        }

        if (achiveRewardData.rewardGold != 0)
        {
            if (!valueLabel1.enabled)
            {
                valueLabel1.enabled = valueSprite1.enabled = true;
                valueLabel1.text = achiveRewardData.rewardGold.ToString();
                valueSprite1.spriteName = "star_small";
            }
            else
            {
                valueLabel2.enabled = valueSprite2.enabled = true;
                valueLabel2.text = achiveRewardData.rewardGold.ToString();
                valueSprite2.spriteName = "star_small";
            }
        }

        if (achiveRewardData.rewardSilver != 0)
        {
            if (!valueLabel1.enabled)
            {
                valueLabel1.enabled = valueSprite1.enabled = true;
                valueLabel1.text = achiveRewardData.rewardSilver.ToString();
                valueSprite1.spriteName = "silver_ico_small";
            }
            else
            {
                valueLabel2.enabled = valueSprite2.enabled = true;
                valueLabel2.text = achiveRewardData.rewardSilver.ToString();
                valueSprite2.spriteName = "silver_ico_small";
            }
        }

        valueSprite1.MakePixelPerfect();
        valueSprite2.MakePixelPerfect();

        if (shareSocialButtonController != null)
        {
            shareSocialButtonController.iconId = sprite.spriteName;
            // The share text is built after the title and description are set. Title "Foo" and
            // description "Bar" fill the localized pattern with "\"Foo\". Bar".
            shareSocialButtonController.shareTextMessage = string.Format(Localization.instance.Get("#SHARE_NEW_ACHIEVE"), "\"" + title.text + "\". " + descr.text);
        }
        label_border.enabled = false;

        levelTitle.enabled = false;
        levelLine.enabled = false;
        Reload(gained);
    }

    public void Reload(bool gained)
    {
        // The share button is hidden by scaling it to zero, not by disabling it, and it is
        // restored to unit scale once the achievement is earned.
        if (gained)
        {
            unTint.enabled = false;
            bg_inactive.enabled = false;
            bg_active.enabled = true;
            sprite.color = Color.white;
            if (shareSocialButtonController != null)
                shareSocialButtonController.gameObject.transform.localScale = Vector3.one;
        }
        else
        {
            unTint.enabled = true;
            bg_inactive.enabled = true;
            bg_active.enabled = false;
            sprite.color = disabledAchieveColorTint;
            if (shareSocialButtonController != null)
                shareSocialButtonController.gameObject.transform.localScale = Vector3.zero;
        }
    }

    void ClickHandler(object sender)
    {
    }
}
