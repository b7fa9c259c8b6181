/*
 * Displays a Card through a ViewDeckItem child built from a prefab in Awake, and refreshes that
 * view whenever the Card property is assigned and again in Start.
 */
using UnityEngine;
using com.fenbenix.td.model;

public class DragCardController : MonoBehaviour
{
	
	public GameObject viewDeckItemPrefab;
	ViewDeckItem _viewDeckItem;
	Card _card;

	public Card Card
	{
		get { return _card; }
		set { 
			_card = value;
			UpdateView ();
		}
	}

	void Awake()
	{
		if( viewDeckItemPrefab != null )
		{
			_viewDeckItem = ( UnityEngine.Object.Instantiate( viewDeckItemPrefab ) as GameObject ).GetComponent<ViewDeckItem>();
			_viewDeckItem.transform.parent = transform;
			_viewDeckItem.transform.localPosition = Vector3.zero;
			_viewDeckItem.transform.localScale = Vector3.one;
		}
	}
	
	// Use this for initialization
	void Start () {
		UpdateView ();
	}

	/// <summary>
	/// Runs only when both the view and a card exist, so an assignment made before Awake or with no
	/// prefab is applied by the later Start call.
	/// </summary>
	void UpdateView()
	{
		if( _viewDeckItem != null && _card != null)
		{
			_viewDeckItem.SetCard( _card );
			_viewDeckItem.SetState( ViewDeckItem.ViewState.VS_Normal );
			// The view's collider is switched off.
			_viewDeckItem.bCollider.enabled = false;
		}
	}
}
