using UnityEngine;

/// <summary>
/// Card slot button of an in-game card panel; CardPanelController keys each slot by its index
/// as a string and stores it in id.
/// </summary>
public class CardButtonController : MonoBehaviour
{
    public string id;
}
