/*
 * Removes its own GameObject when OnEndAnimation is called.
 */
using UnityEngine;

public class PriceIncreseController : MonoBehaviour {
	public UILabel PriceLabel;


	public void OnEndAnimation()
	{
	
		Destroy(gameObject);
	}
}
