/*
 * Builds the pre-session level info panel: the localized level caption, up to two achievement
 * items, and a row of enemy wave icons with hover and press hints. Start picks a compact layout
 * for random game modes, which skips the achievements and repositions the frame. The full layout
 * also starts a forecast transaction. Its Done callback refreshes achievement progress text
 * through the controllers kept in _achieveItemControllers. OnDestroy detaches that callback if the
 * transaction is still pending.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System.Collections.Generic;
using UnityEngine;

public class SessionLevelInfoController : MonoBehaviour
{
    public UILabel CaptionLabel;
    public UISlicedSprite CaptionBg;

    public UILabel AchieveLabel;
    public UISlicedSprite AchieveLine;

    public UISprite Tint;
    public UISlicedSprite Bg;

    public UIPanel EnemyWaveContainer;
    public UISlicedSprite EnemyWaveBg;

    public GameObject WaveIconPrefab;
    public GameObject AchieveItemPrefab;

    public Transform hint;
    public UILabel hintLabel;

    /// <summary>
    /// Maps achievement keys to the item controllers created by SetAchieve, so forecast results can
    /// update the matching item.
    /// </summary>
    private Dictionary<string, AchieveItemController> _achieveItemControllers = new Dictionary<string, AchieveItemController>();

    /// <summary>
    /// Holds the pending forecast transaction. It is cleared in its Done callback and in OnDestroy.
    /// </summary>
    private ITransaction _transaction;
    public bool isCompactMode;

    public UISprite hintBackground;

    /////////////////////////////////////////////////////////////////////////////
    private void Awake()
    {
        // The hint stays hidden until a wave icon triggers OnHintShow.
        hintLabel.enabled = false;
        hintBackground.enabled = false;
    }

    /////////////////////////////////////////////////////////////////////////////
    private void Start()
    {
        isCompactMode = GameModesExpansions.IsRandom(LevelManager.Instance.CurrentLevel.Mode);

        CaptionLabel.text = Localization.instance.Get(LevelManager.Instance.CurrentLevel.LevelSL.name);

        if (!isCompactMode)
        {
            FillAchieves();

            if (GameManager.Instance.SessionState != null)
            {
                // The forecast is only requested when a session state exists. Without one, items
                // keep the progress text set in SetAchieve.
                _transaction = ProfileManager.Instance.ForecastAchieves(GameManager.Instance.SessionState.CreateSessionAction());
                _transaction.Done += ForecastAchieves_Done;
            }
        }
        else
        {
            // The compact layout shrinks the background to height 202 and moves the caption,
            // caption background, tint and the whole panel. It also hides the achievement header
            // and line.
            var size = Bg.transform.localScale;
            Bg.transform.localScale = new Vector3(size.x, 202, size.z);

            var pos = CaptionLabel.transform.localPosition;
            CaptionLabel.transform.localPosition = new Vector3(pos.x, -11, pos.z);

            pos = CaptionBg.transform.localPosition;
            CaptionBg.transform.localPosition = new Vector3(pos.x, -16, pos.z);

            pos = Tint.transform.localPosition;
            Tint.transform.localPosition = new Vector3(pos.x, -100, pos.z);

            pos = gameObject.transform.localPosition;
            gameObject.transform.localPosition = new Vector3(pos.x, 100, pos.z);

            AchieveLabel.enabled = AchieveLine.enabled = false;
        }

        FillEnemyWaveIcons();
    }

    /////////////////////////////////////////////////////////////////////////////
    private void ForecastAchieves_Done(ITransaction sender)
    {
        // Cleared first so OnDestroy does not unsubscribe from a transaction that has already
        // finished.
        _transaction = null;

        if (sender.Error != null)
            return;

        AchieveStatus[] array = (sender.GetResult() as ForecastAchieveActionResult).Return;
        if (array != null && array.Length > 0)
        {
            foreach (var v in array)
                UpdateAchieve(v);
        }
    }

    /////////////////////////////////////////////////////////////////////////////
    private void UpdateAchieve(AchieveStatus achievesStatus)
    {
        // Completed achievements are left as shown. Progress text is only rewritten for items
        // created here whose target count is above 1.
        Achieve achieve = ProfileManager.Instance.Profile.Achieves[achievesStatus.Key];
        if (achieve.Completed)
            return;

        AchieveItemController c;
        if (_achieveItemControllers.TryGetValue(achievesStatus.Key, out c) && achieve.Params.AchieveSL.targetCount > 1)
            c.StringLevel = achieve.Params.GetProgressString(achievesStatus.Progress);
    }

    /////////////////////////////////////////////////////////////////////////////
    public void ContinueClickHandler(GameObject go)
    {
        Destroy(gameObject);
    }

    public void HelpScreenClickHandler(GameObject go)
    {
        TutorialManager.Instance.ShowSessionHints();
        Destroy(gameObject);
    }
 
    /////////////////////////////////////////////////////////////////////////////
    private void FillAchieves()
    {
        Achieve achieve;

        // Level slots 0 and 1 go at fixed positions, one above the other; a null slot adds
        // nothing.
        achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 0);
        SetAchieve(achieve, new Vector3(-235.0f, 178.0f, -5f));

        achieve = ProfileManager.Instance.Profile.GetAchieveInLevel(LevelManager.Instance.CurrentLevel, 1);
        SetAchieve(achieve, new Vector3(-235.0f, 69.0f, -4f));
    }

    /////////////////////////////////////////////////////////////////////////////
    private void SetAchieve(Achieve achieve, Vector3 position)
    {
        if (achieve == null)
            return;

        GameObject achieveItemGO = NGUITools.AddChild(gameObject, AchieveItemPrefab);
        AchieveItemController controller = achieveItemGO.GetComponent<AchieveItemController>();

        achieveItemGO.transform.localPosition = position;

        controller.InitWithAchievment(achieve, achieve.Completed);

        if (achieve.Params.AchieveSL.targetCount > 1)
            controller.StringLevel = achieve.Params.ProgressString;

        // Dictionary.Add throws if both slots return achievements with the same key.
        _achieveItemControllers.Add(achieve.Key, controller);
    }

    /////////////////////////////////////////////////////////////////////////////
    private void FillEnemyWaveIcons()
    {
		string[] arr = LevelManager.Instance.CurrentLevel.LevelSL.uniqueWaveIcons;

        int count = arr.Length;

        // Icons are spaced 60 apart, and the container is shifted left by half the row width to
        // center the row. Four icons sit at x 0 to 180, with the container at -90.
        EnemyWaveContainer.gameObject.transform.localPosition = new Vector3(-((count - 1) * 60) / 2f, -92f, 0);

        for (int i = 0; i < count; i++)
        {
            GameObject waveIconGO = NGUITools.AddChild(EnemyWaveContainer.gameObject, WaveIconPrefab);
            // Each later icon gets a z 10 lower, starting from -10 for the first.
            waveIconGO.transform.localPosition = new Vector3(i * 60, 0, -(i + 1) * 10);

            WaveIconController controller = waveIconGO.GetComponent<WaveIconController>();
			controller.sprite.spriteName = arr[i];

            controller.sprite.transform.localPosition = Vector3.zero;

            //hint switch
            UIButtonMessage mes = controller.gameObject.AddComponent<UIButtonMessage>();
            mes.target = gameObject;
            mes.trigger = UIButtonMessage.Trigger.OnMouseOver;
            mes.functionName = "OnHintShow";

            mes = controller.gameObject.AddComponent<UIButtonMessage>();
            mes.target = gameObject;
            mes.trigger = UIButtonMessage.Trigger.OnMouseOut;
            mes.functionName = "OnHintHide";

            //press and release
            mes = controller.gameObject.AddComponent<UIButtonMessage>();
            mes.target = gameObject;
            mes.trigger = UIButtonMessage.Trigger.OnPress;
            mes.functionName = "OnHintShow";

            mes = controller.gameObject.AddComponent<UIButtonMessage>();
            mes.target = gameObject;
            mes.trigger = UIButtonMessage.Trigger.OnRelease;
            mes.functionName = "OnHintHide";
        }
    }

    /////////////////////////////////////////////////////////////////////////////
    private void OnHintShow(GameObject go)
    {
        // The hint takes the icon's local position within the wave container.
        hint.localPosition = go.transform.localPosition;
        hintLabel.enabled = true;

		// #CREEP_XXX_HINT
		var spriteName = go.GetComponent<WaveIconController>().sprite.spriteName;
		// The key uses the sprite name in upper case, so a sprite named spider reads
		// #CREEP_SPIDER_HINT.
		hintLabel.text = Localization.instance.Get("#CREEP_" + spriteName.ToUpper() + "_HINT");
        hintBackground.enabled = true;
    }

    /////////////////////////////////////////////////////////////////////////////
    private void OnHintHide(GameObject go)
    {
        hintLabel.enabled = false;
        hintBackground.enabled = false;
    }

    /////////////////////////////////////////////////////////////////////////////
    private void OnDestroy()
    {
        // Unsubscribes a still-pending forecast so its Done callback cannot run on a destroyed
        // panel.
        if (_transaction != null)
        {
            _transaction.Done -= ForecastAchieves_Done;
            _transaction = null;
        }
    }
}
