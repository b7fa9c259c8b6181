/*
 * Spreads the two containers symmetrically by 39 units per card beyond three. For example, 5 cards
 * puts them at ±78, and 3 cards leaves both at 0.
 */
using UnityEngine;

public class SessionHintPanelController : MonoBehaviour {

	public GameObject leftContainer;
	public GameObject rightContainer;

	public void Reposition(int allCardsInDeckNum)
	{
		float _move = (allCardsInDeckNum-3)*39;
		leftContainer.transform.localPosition = new Vector3(-_move,0f,0f);
		rightContainer.transform.localPosition = new Vector3(_move,0f,0f);
	}
}
