/*
 * Holds a GameEntitySL reference on a GameObject through a plain property.
 */
using UnityEngine;

public class EncyclopediaItemData : MonoBehaviour
{
	private GameEntitySL gameEntitySL;
	
	public GameEntitySL GameEntity
	{
		get
		{
			return gameEntitySL;
		}
		set
		{
			gameEntitySL = value;
		}
	}
}
