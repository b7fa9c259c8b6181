/*
 * Plays the fuse result animation. A main card's level bar fills while medium cards fly in one by
 * one, and each card pushes the bar up by its fuse power until the level returned by the server is
 * reached. SetStartData must run before Start. Start binds the cards and clones the main card into
 * _tempCard. Update then drives everything frame by frame: NextCard picks the next target level,
 * and CardFused either moves to the next card or starts a closing phase. When the closing pause
 * ends, the object destroys itself and raises EventEndAnimation.
 */
using System;
using com.fenbenix.td.core;
using UnityEngine;

using com.fenbenix.td.model;

public class FuseAnimationController : MonoBehaviour
{
	/// <summary>
	/// Slider value at which the current card's animation stops; NextCard sets it to the fractional
	/// progress of the target level, or to 1 when that level is the rarity's limit.
	/// </summary>
	private float sliderStopValue = 0.8f;
	/// <summary>
	/// Slider step per frame; starting from 0, the bar takes about 25 frames to fill.
	/// </summary>
	private float sliderAnimSpeed = 0.04f;
    /// <summary>
    /// Frames to wait before the first card moves in; Update counts it down and calls NextCard when
    /// it reaches 0.
    /// </summary>
    private int startDelay = 20;
	
	public Transform mainCardContainer;
    public GameObject infoCardPrefab;
    public Transform[] mediumCardPositions;
    public GameObject mediumCardPrefab;
    private Card[] _mediumCardItems = new Card[0];
    private Card _mainCardItem;
    /// <summary>
    /// Level returned by the server; NextCard clamps the simulated level to it, so the animation
    /// never shows more than was gained.
    /// </summary>
    private float _resultFuseLevel;
    /// <summary>
    /// Count of medium cards actually bound in Start; CardFused compares cardIncr against it to
    /// detect the last card.
    /// </summary>
    private int _cardNum;

    /// <summary>
    /// Эффекты анимации
    /// </summary>
    public GameObject fxContainer;
    public UIFXComponent levelFxComponent;

    /// <summary>
    /// Replaced in NextCard by the x scale of the parent UIRoot, so card move targets are given in
    /// unscaled units and then multiplied by it.
    /// </summary>
    private float rootScale = 0.002604167f;

	private InfoCardController _mainCard;
    private MediumCardController[] _mediumCards;

    public event EventHandler EventEndAnimation;

    /// <summary>
    /// Index of the medium card currently being fused in; NextCard uses it for both the card's
    /// power and its slot.
    /// </summary>
    private int cardIncr;
    /// <summary>
    /// Integer level the bar must reach for the current card; animLevelIncr counts up toward it
    /// from the main card's starting level.
    /// </summary>
    private int animLevelCount;
    private int animLevelIncr;
    /// <summary>
    /// Frame counter; it is set to 30 only when the last card is fused, and it paces the closing
    /// phase.
    /// </summary>
    private float pause;
    private bool isEndAnimation;
    /// <summary>
    /// Working copy of the main card whose FuseLevel accumulates each card's power, so the card
    /// passed in keeps its level.
    /// </summary>
    private Card _tempCard;

	void Awake()
	{
        // The main card and one medium card per slot are created once and parented with zero
        // position and unit scale, so each takes its container's layout.
        _mainCard = (Instantiate(infoCardPrefab) as GameObject).GetComponent<InfoCardController>();
        _mainCard.transform.parent = mainCardContainer;
        _mainCard.transform.localPosition = Vector3.zero;
        _mainCard.transform.localScale = Vector3.one;
		_mainCard.hideOnStart = false;
		
        _mediumCards = new MediumCardController[mediumCardPositions.Length];
        for (int i = 0; i < mediumCardPositions.Length; i++)
        {
            _mediumCards[i] = (Instantiate(mediumCardPrefab) as GameObject).GetComponent<MediumCardController>();
            _mediumCards[i].transform.parent = mediumCardPositions[i];
            _mediumCards[i].transform.localPosition = Vector3.zero;
            _mediumCards[i].transform.localScale = Vector3.one;
        }
	}

    public void SetStartData(float resultFuseLevel, Card mainCardItem, Card[] mediumCardItems)
    {
        _mainCardItem = mainCardItem;
        _mediumCardItems = mediumCardItems;
        _resultFuseLevel = resultFuseLevel;
    }
	
	// Use this for initialization
	void Start ()
	{
		cardIncr = 0;
        // Binds only as many cards as both arrays allow; the next loop hides slots left without a
        // card, e.g. 2 items and 6 slots hide the slots at indices 2 to 5.
        for (int i = 0; i < _mediumCardItems.Length && i < _mediumCards.Length; i++)
        {
            _mediumCards[i].Card = _mediumCardItems[i];
            _mediumCards[i].checkOnClick = false;
            _mediumCards[i].infoButton.IsVisible = false;
            _cardNum++;
        }
        for (int i = _mediumCardItems.Length; i < _mediumCards.Length; i++)
        {
            mediumCardPositions[i].gameObject.SetActiveRecursively(false);
        }
		
        _mainCard.Show(_mainCardItem, InfoCardController.InfoCardModes.ControlMode);
        // The bar starts at the card's current integer level; _tempCard then receives the added
        // power card by card.
        animLevelIncr = _mainCardItem.Params.FuseLevelInt;
        _tempCard = _mainCardItem.Clone() as Card;
	}

	void Update()
	{
        // Three phases: the start countdown, the closing phase after the last card, and the normal
        // bar animation.
        if (startDelay > 0)
        {
            startDelay--;
            if (startDelay == 0)
            {
                NextCard();
            }
        }
        else if (isEndAnimation)
        {
            pause--;
            if (pause <= 0)
            {
                OnEndAnimation();
            }
            // Halfway through the 30-frame closing pause, the medium cards are hidden and the main
            // card container is moved by iTween over 1.5 seconds.
            if (pause == 15)
            {
                HideAllCards();
                iTween.MoveTo(mainCardContainer.gameObject, new Vector3(0, 0, -1), 1.5f);
            }
            fxContainer.active = false;
        }
		else
		{
            if (pause <= 0)
            {
                if (_mainCardItem != null)
                {
                    // While below the target level, the bar fills to 1; then the level goes up by
                    // one and a sound plays. The label, the level FX and the reset of the bar to 0
                    // happen only while the level is within the rarity's limit.
                    if (animLevelIncr < animLevelCount)
                    {
                        if (_mainCard.levelProgress.sliderValue >= 1)
                        {
                            animLevelIncr++;
                            AudioManager.Instance.PlayGUISound("fuse");
                            if (animLevelIncr <= _mainCardItem.Params.RaritySetting.levelLimit)
                            {
                                
                                _mainCard.levelLabel.text = Localization.instance.Get("#LEVEL") + " " + animLevelIncr.ToString() + "/" + _mainCardItem.Params.RaritySetting.levelLimit.ToString();
                                ShowNewLevelFX();
                                _mainCard.levelProgress.sliderValue = 0;
                            }
                        }
                        else
                        {
                            _mainCard.levelProgress.sliderValue += sliderAnimSpeed;
                        }
                    }
                    // At the target level the bar fills only to sliderStopValue, and then the card
                    // counts as fused; e.g. with a stop value of 0.6, the bar rises in 0.04 steps
                    // and CardFused runs on the first frame it is at or above 0.6.
                    if (animLevelIncr == animLevelCount)
                    {
                        if (_mainCard.levelProgress.sliderValue < sliderStopValue)
                        {
                            _mainCard.levelProgress.sliderValue += sliderAnimSpeed;
                        }
                        else
                        {
                            CardFused();
                        }
                    }
                }
            }
            pause--;
            // The FX follows the bar tip, e.g. a slider value of 0.5 places it at x = 158.
            fxContainer.transform.localPosition = new Vector3(_mainCard.levelProgress.sliderValue * 316, 0, 0);
		}
    }

    /// <summary>
    /// Called from Update once the bar's stop value is reached. After the last card it starts the
    /// closing phase; otherwise it moves to the next card and shows the FX again.
    /// </summary>
    public void CardFused()
    {
        cardIncr++;
        fxContainer.SetActiveRecursively(false);
        if (cardIncr == _cardNum)
        {
            isEndAnimation = true;
            pause = 30;
            AudioManager.Instance.PlayGUISound("fuseEnd");
        }
        else
        {
            NextCard();
            fxContainer.SetActiveRecursively(true);
        }
    }

    /// <summary>
    /// Adds the current medium card's fuse power to _tempCard and clamps the result to the server
    /// level. It derives animLevelCount and sliderStopValue from that level, then moves the card's
    /// slot toward the main card with its z offset by cardIncr.
    /// </summary>
    void NextCard()
    {        
        // вычисляем УРОВЕНЬ ПРОКАЧКИ
        _tempCard.FuseLevel = _tempCard.Params.GetLevelByAddFusePower(_mediumCards[cardIncr].Card.Params.FusePower);
        
		// не дадим перепрыгнуть целевой уровень
        if (_tempCard.FuseLevel > _resultFuseLevel) _tempCard.FuseLevel = _resultFuseLevel;
        
		animLevelCount = _tempCard.Params.FuseLevelInt;
		
        // At the level limit the bar fills completely instead of stopping at the leftover
        // progress.
        sliderStopValue = (animLevelCount == _tempCard.Params.RaritySetting.levelLimit) ? 1f : (float)_tempCard.Params.FuseProgress;
		
        rootScale = NGUITools.FindInParents<UIRoot>(gameObject).gameObject.transform.localScale.x;
        iTween.MoveTo(mediumCardPositions[cardIncr].gameObject, new Vector3(-250 * rootScale, 100 * rootScale, (-80f + cardIncr) * rootScale), 2f);
        
		AudioManager.Instance.PlayGUISound("OpenCard");
    }

    void HideAllCards()
    {
        for (int i = 0; i < mediumCardPositions.Length; i++)
        {
            mediumCardPositions[i].gameObject.SetActiveRecursively(false);
        }
    }

    public void ShowNewLevelFX()
    {
        levelFxComponent.OnAction();
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the event handlers still run while this
    /// object is live.
    /// </summary>
    public void OnEndAnimation()
    {
        // Уведомим родителя об окончании анимации
        Destroy(gameObject);
        if (EventEndAnimation != null)
        {
            EventEndAnimation(this, EventArgs.Empty);
        }
    }
}
