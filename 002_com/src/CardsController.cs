/*
 * Destroys every object tagged EditorOnly when it wakes. ArrangeGUI centres this object over every
 * card panel: it adds up the panels' widths with 2 units between them. It counts as arranged only
 * when no panel still has width 0.
 */
using UnityEngine;
using System;

public class CardsController : MonoBehaviour {
  public float CardsWidth;
  public bool isArrange = false;
  
  private void Awake() {
    Clear();
  }

  private void Start() {
    CardsWidth = 0;
  }
  
  private void Update() {
    if (!isArrange) {
    }
  }

  private void Clear() {
    GameObject[] objs = GameObject.FindGameObjectsWithTag("EditorOnly");
    foreach (GameObject obj in objs) {
      UnityEngine.Object.Destroy(obj);
    }
    CardsWidth = 0;
  }

  private void ArrangeGUI() {
    CardPanelController[] cards = Resources.FindObjectsOfTypeAll(typeof(CardPanelController)) as CardPanelController[];
    CardsWidth = 0;
    isArrange = true;
    foreach (CardPanelController card in cards) {
      if (card.PanelWidth == 0) {
        isArrange = false;
      }
      CardsWidth += card.PanelWidth + 2;
      GameObject go = card.GetCardById("0");
      if (go) {
      }        
    }
    // Centred on the summed width: panels of 197 and 133 give 334 and an x of -167, raised 100
    // units.
    transform.localPosition = new Vector3(Mathf.RoundToInt(-CardsWidth/2), 100, 0);
  }
}
