/*
 * A small card that stretches to any width and height. With isArrange on, Start first records the
 * prefab's design sizes and positions, then Arrange fits the parts to the new size. Each strip
 * stretches by the width change, and the art keeps its aspect. Rows move toward or away from the
 * centre by half the height change, and the side buttons move outward by half the width change.
 * Click and InfoClick pass on the two taps.
 */
using UnityEngine;
using System;
using com.fenbenix.td.model;

public class SmallInfoCardController : MonoBehaviour {

  /// <summary>
  /// The target size, in the border's units; read only when isArrange is on at Start.
  /// </summary>
  public float width = 0;
  public float height = 0;

  public UISlicedSprite border;
  public UISprite cardSprite;
  public UISprite lockSprite;
  public UISprite gradientTint;
  public UISprite shadowGradientTint;
  public UISlicedSprite topBG;
  
  public IconTextFieldController priceItem;
  public IconTextFieldController titleItem;
  
  public GameObject topPanel;
  public GameObject infoBtn;
  public GameObject newBtn;
  public UISlicedSprite checkSprite;

  public bool isArrange = false;
  public bool SetUpdateHash = false;

  /// <summary>
  /// Design values recorded by UpdateHash; Arrange measures every change against them.
  /// </summary>
  private float _widthHash = 0;
  private float _heightHash = 0;

  private Vector3 _titleItemPositionHash = new Vector3();
  private Vector3 _topPanelPositionHash = new Vector3();
  private Vector3 _cardSpritePositionHash = new Vector3();
  private Vector3 _gradientTintPositionHash = new Vector3();
  private Vector3 _infoBtnPositionHash = new Vector3();
  private Vector3 _priceItemPositionHash = new Vector3();
  private Vector3 _shadowGradientTintPositionHash = new Vector3();
  
  private Vector3 _gradientTintScaleHash = new Vector3();
  private Vector3 _titleItemBGScaleHash = new Vector3();
  private Vector3 _topBGScaleHash = new Vector3();
  private Vector3 _cardSpriteScaleHash = new Vector3();
  private Vector3 _shadowGradientTintScaleHash = new Vector3();

  public event EventHandler Click;
  public event EventHandler InfoClick;

  /// <summary>
  /// Any payload the caller attaches; nothing here reads it.
  /// </summary>
  public object Content{ get; set; }

  protected void Start() {
    // The recording must come first, because Arrange overwrites the transforms it reads.
    if (isArrange) {
      UpdateHash();
      Arrange();
    }
  }

  private void OnClick() {
    if (Click != null) {
      Click(this, EventArgs.Empty);
    }
  }

  private void OnInfoClick() {
    if (InfoClick != null) {
      InfoClick(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Captures the prefab's design-time positions and scales, with the border's scale as the reference
  /// size.
  /// </summary>
  private void UpdateHash() {
    _widthHash = border.transform.localScale.x;
    _heightHash = border.transform.localScale.y;

    _titleItemPositionHash = titleItem.transform.localPosition;
    _topPanelPositionHash = topPanel.transform.localPosition;
    _cardSpritePositionHash = cardSprite.transform.localPosition;
    _gradientTintPositionHash = gradientTint.transform.localPosition;
    _infoBtnPositionHash = infoBtn.transform.localPosition;
    _priceItemPositionHash = priceItem.transform.localPosition;
    _shadowGradientTintPositionHash = shadowGradientTint.transform.localPosition;

    _gradientTintScaleHash = gradientTint.transform.localScale;
    _titleItemBGScaleHash = titleItem.bg.transform.localScale;
    _topBGScaleHash = topBG.transform.localScale;
    _cardSpriteScaleHash = cardSprite.transform.localScale;
    _shadowGradientTintScaleHash = shadowGradientTint.transform.localScale;
  }

  private void Arrange() {
    border.transform.localScale = new Vector3(width, height, 1);

    // Each strip keeps its design margin to the border: new x = width - (design width - design x).
    // A 100-wide border with 90-wide art stretched to 120 gives 110.
    float cardSpriteXScale = width - (_widthHash - _cardSpriteScaleHash.x);
    // Height grows in proportion to keep the art's aspect: 90x90 art at a width of 110 becomes 110
    // high.
    cardSprite.transform.localScale = new Vector3(cardSpriteXScale, _cardSpriteScaleHash.y + _cardSpriteScaleHash.y / _cardSpriteScaleHash.x * (cardSpriteXScale - _cardSpriteScaleHash.x), 1);
    gradientTint.transform.localScale = new Vector3(width - (_widthHash - _gradientTintScaleHash.x), _gradientTintScaleHash.y, 1);
    titleItem.bg.transform.localScale = new Vector3(width - (_widthHash - _titleItemBGScaleHash.x), _titleItemBGScaleHash.y, 1);
    topBG.transform.localScale = new Vector3(width - (_widthHash - _topBGScaleHash.x), _topBGScaleHash.y, 1);
    shadowGradientTint.transform.localScale = new Vector3(width - (_widthHash - _shadowGradientTintScaleHash.x), _shadowGradientTintScaleHash.y, 1);

    // Half the height change, positive when the card shrinks. Rows above the centre (y > 0) move
    // down by it and rows below move up, so a 140-high card shrunk to 120 pulls each row 10 units
    // inward.
    float differenceHeight = (_heightHash - height) / 2;

    // The art also shifts by half its own growth, so its outer edge moves only by the height
    // change.
    float differenceCardHeight = (cardSprite.transform.localScale.y - _cardSpriteScaleHash.y) / 2;
    cardSprite.transform.localPosition = new Vector3(_cardSpritePositionHash.x, _cardSpritePositionHash.y > 0? _cardSpritePositionHash.y - (differenceHeight + differenceCardHeight) : _cardSpritePositionHash.y + (differenceHeight + differenceCardHeight), _cardSpritePositionHash.z);
    titleItem.transform.localPosition = new Vector3(_titleItemPositionHash.x, _titleItemPositionHash.y > 0? _titleItemPositionHash.y - differenceHeight : _titleItemPositionHash.y + differenceHeight, _titleItemPositionHash.z);
    topPanel.transform.localPosition = new Vector3(_topPanelPositionHash.x, _topPanelPositionHash.y > 0? _topPanelPositionHash.y - differenceHeight : _topPanelPositionHash.y + differenceHeight, _topPanelPositionHash.z); 
    gradientTint.transform.localPosition = new Vector3(_gradientTintPositionHash.x, _gradientTintPositionHash.y > 0? _gradientTintPositionHash.y - differenceHeight : _gradientTintPositionHash.y + differenceHeight, _gradientTintPositionHash.z);
    shadowGradientTint.transform.localPosition = new Vector3(_shadowGradientTintPositionHash.x, _shadowGradientTintPositionHash.y > 0? _shadowGradientTintPositionHash.y - differenceHeight : _shadowGradientTintPositionHash.y + differenceHeight, _shadowGradientTintPositionHash.z);
    

    // The buttons move outward by half the width change: going from 100 to 120, a button at x 40
    // moves to 50 and one at -40 moves to -50.
    float differenceBtns = (width - _widthHash) / 2;
    infoBtn.transform.localPosition = new Vector3(_infoBtnPositionHash.x > 0? _infoBtnPositionHash.x + differenceBtns : _infoBtnPositionHash.x - differenceBtns, _infoBtnPositionHash.y, _infoBtnPositionHash.z);   
    priceItem.transform.localPosition = new Vector3(_priceItemPositionHash.x > 0? _priceItemPositionHash.x + differenceBtns : _priceItemPositionHash.x - differenceBtns, _priceItemPositionHash.y, _priceItemPositionHash.z);   
  }
}
