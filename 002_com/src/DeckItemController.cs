/*
 * One deck slot's view. It shows the slot card's sprite and keeps a state that mouse handlers
 * drive. Setting either Entity or DeckSlotData refreshes the sprite, and setting State clears
 * isArrange.
 */
using UnityEngine;
using System;

public class DeckItemController : Mediator
{
  public enum StateEnum
  {
    Normal,
    Hover,
    Press,
    Select,
    Disable,
    Lock
  }
    
  public float width = 57;
  public float height = 68;

  public UISlicedSprite border;
  private UISprite cardSprite;
  public GameObject priceItem;
  
  public bool isArrange = false;

  private com.fenbenix.td.model.DeckSlot deckSlotItemData;
  private GameEntitySL _entity;

  [SerializeField]
  private StateEnum currentState;  
  
  public override void Awake() {
    // Without a "CardSprite" child, cardSprite stays null and the sprite is never set.
    Transform tr = transform.FindChild("CardSprite");
    if (tr != null) {
      cardSprite = tr.GetComponent<UISprite>();
    }
  }

  public override void Start() {
    Arrange();
  }

  public GameEntitySL Entity {
    get { return _entity; }
    set {
      _entity = value;
      UpdateViewByEntity();
    }
  }
  
  private void UpdateViewByEntity() {
    if (cardSprite != null) {
      // The key comes from the deck slot's card, lowercased, not from Entity.
      string key = deckSlotItemData.Card.Params.SpriteKey.ToLower();
      cardSprite.spriteName = key;
    }
  }
  
  private void Arrange() {
  }

  public StateEnum State {
    get { return currentState; }
    set {
      currentState = value;
      // Clearing isArrange marks the view for layout again after any state change.
      isArrange = false;
    }
  }

  public com.fenbenix.td.model.DeckSlot DeckSlotData {
    get { return deckSlotItemData; }
    set {
      deckSlotItemData = value;
      UpdateViewByEntity();
    } 
  }

  public void MouseOverHandler(GameObject go) {
    // Locked, disabled and selected slots ignore hover, press and mouse-out, so those states hold
    // until State is set directly.
    if (currentState != StateEnum.Lock && currentState != StateEnum.Disable && currentState != StateEnum.Select) {
      State = StateEnum.Hover;
    }
  }

  public void MousePressHandler(GameObject go) {
    if (currentState != StateEnum.Lock && currentState != StateEnum.Disable && currentState != StateEnum.Select) {
      State = StateEnum.Press;
    }
  }

  public void MouseOutHandler() {
    if (currentState != StateEnum.Lock && currentState != StateEnum.Disable && currentState != StateEnum.Select) {
      State = StateEnum.Normal;
    }
  }
}
