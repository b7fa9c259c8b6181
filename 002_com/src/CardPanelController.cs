/*
 * Builds one panel of cards. Start clones the card template CardsNum times into the panel's grid
 * and keys each clone by its index. It then sizes the frame from the card count and the type
 * label's width. ArrangeGUI lays out the frame every frame until isArrange is set. A panel with
 * AttachGO waits for the panel it hangs on, so attached panels line up left to right.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CardPanelController : MonoBehaviour {

  public GameObject Background;
  public GameObject Border;
  public GameObject Blink;
  public GameObject TypePanel;
  public GameObject TypeLabel;
  public GameObject DecorLeft;
  public GameObject DecorRight;
  public GameObject CardsPanel;
  public GameObject CardInstance;
  public GameObject AttachGO;
  public float PanelWidth;
  public float TypeWidth;
  private UIGrid CardsGrid;
  public int CardsNum;
  public bool isArrange = false;

  public Dictionary<string, GameObject> CardDict = new Dictionary<string, GameObject>();

  private void Awake() {
  }

  private void Start() {
    CardsGrid = CardsPanel.GetComponentInChildren<UIGrid>();

    for (int i = 0; i < CardsNum ; i++) {
      GameObject newCard = UnityEngine.Object.Instantiate(CardInstance) as GameObject;
      newCard.transform.parent = CardsPanel.transform;
      newCard.transform.localScale = Vector3.one;
      // Keys are the index as a string, "0" to CardsNum-1; GetCardById and GetControllerById look
      // cards up by these keys.
      CardDict.Add(i.ToString(), newCard);
      CardButtonController cont = GetControllerById (i.ToString());
      cont.id = i.ToString();
    }

    
    
    CardsGrid.Reposition();
    // The width is 64 units a card plus 5, so 3 cards give 197; ArrangeGUI sizes the blink, border
    // and background from it.
    PanelWidth = CardsNum * 64 + 5;

    TypeWidth = TypeLabel.GetComponentInChildren<UILabel>().relativeSize.x *25;
    // A short type label still gets a 90-unit tab.
    if (TypeWidth < 90) TypeWidth = 90;

    ArrangeGUI();    
  }

  private void Update() {
    if (!isArrange) {
      ArrangeGUI();
    }
  }

  private void Destroy() {
    PanelWidth = 0;
    TypeWidth = 0;
  }

  public GameObject GetCardById(string id) {
    GameObject res = null;
    if (CardDict.ContainsKey(id)) {
      res = CardDict[id];
    }
    return res;
  }

  /// <summary>
  /// Returns null for an unknown id, or when the card holds no CardButtonController.
  /// </summary>
  public CardButtonController GetControllerById(string id) {
    CardButtonController res = null;
    if (CardDict.ContainsKey(id)) {
      res = CardDict[id].GetComponentInChildren<CardButtonController>();
    }
    return res;
  }

  private void ArrangeGUI() {
    Blink.transform.localPosition = new Vector3(4, -3, -1);
    Blink.transform.localScale = new Vector3(PanelWidth - 8, 22, 1);
    Border.transform.localScale = new Vector3(PanelWidth, 79, 1);
    Background.transform.localScale = new Vector3(PanelWidth + 4, 86, 1);
    TypePanel.transform.localScale = new Vector3(TypeWidth, 20, 1);
    // The type tab and its label sit centred under the panel, rounded to whole units.
    TypePanel.transform.localPosition = new Vector3(Mathf.Round(PanelWidth / 2), -87, 0);
    TypeLabel.transform.localPosition = new Vector3(Mathf.Round(PanelWidth / 2), -84, 0);

    DecorRight.transform.localPosition = new Vector3(PanelWidth + 10.0f, -22, 0);

    // An attached panel places itself 4 units right of the other panel's right edge, and only once
    // that panel is arranged. Until then isArrange stays false, and Update retries next frame.
    if (AttachGO) {
      float needX = AttachGO.GetComponentInChildren<CardPanelController>().PanelWidth;
      if (AttachGO.GetComponentInChildren<CardPanelController>().isArrange) {
        transform.localPosition = new Vector3(AttachGO.transform.localPosition.x + needX + 4.0f, AttachGO.transform.localPosition.y, 0);
        isArrange = true;
      }
    } else {
      transform.localPosition = new Vector3(0, 0, 0);
      isArrange = true;
    }
  }
}
