/*
 * A deck view that arranges itself once. Start and Update call Arrange while isArrange is false,
 * and Arrange marks the view done and runs Awake again.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeckController : Mediator  {
  public int CardsNum = 0;
  public GameObject CardPrefab;
  public bool isArrange = false;
  public float CardWidth = 57;
  public float CardHeight = 68;
  
  private UISlicedSprite _border;

  protected List<DeckItemController> _deckCards;
  
  public override void Awake() {
    // Mediator's Awake runs only in play mode.
    if (Application.isPlaying) {
      base.Awake();
    }
  }

  public override void Start() {
    Arrange();
  }
  
  public override void Update() {
    if (!isArrange) {
      Arrange();
    }
  }
  
  private void Arrange() {
    isArrange = true;
    
    Awake();
  }
}
