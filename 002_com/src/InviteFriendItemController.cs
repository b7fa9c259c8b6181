/*
 * Shows one invite candidate. InitCandidat builds a friend card from the prefab under this object
 * and fills it from the given player. It then records that player as CurrentPlayer and asks the
 * parent grid to lay its items out again.
 */
using UnityEngine;
using com.fenbenix.td.transaction;
using com.fenbenix.td.core;

public class InviteFriendItemController : MonoBehaviour {

    public GameObject FriendItemPrefab;

    public PlayerScorePosition CurrentPlayer;

    public UICheckbox checkBox;

    // Use this for initialization
    void Awake() {
        // Gives CurrentPlayer a non-null empty value until InitCandidat replaces it.
        CurrentPlayer = new PlayerScorePosition();
    }

    public void InitCandidat(PlayerScorePosition candidat) {
       

        GameObject resultGO = Instantiate(FriendItemPrefab) as GameObject;
        FriendsDeckCard friend = resultGO.GetComponent<FriendsDeckCard>();

        friend.transform.parent = transform;
        friend.transform.localScale = new Vector3(1, 1, 1);
        friend.transform.localPosition = new Vector3(0, 0, 0);
        friend.ShowPrize(false);
        friend.InitCard(candidat);
        friend.ShowInviteFriendName();
        CurrentPlayer = candidat;
        // Removing the card's own UIPanel lets its widgets be drawn by the enclosing panel; this
        // assumes the parent object has a UIGrid.
        if (friend.GetComponent<UIPanel>()) {
            Destroy(friend.GetComponent<UIPanel>());
        }

        transform.parent.GetComponent<UIGrid>().Reposition();

    }

}
