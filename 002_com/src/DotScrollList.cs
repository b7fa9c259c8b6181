using UnityEngine;
using System.Collections.Generic;

public class DotScrollList : MonoBehaviour 
{
	public GameObject prefab;
	List<GameObject> listDot = new List<GameObject>();

    // Use this for initialization
    void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{

	
	}



	/** Подготовить к появлению нужное количество точек **/
	/** то есть удалить все лишнии или наоборот доабвивть если не хватает до нужного количества **/
	public void ResetupDot(int countDot)
	{		
		if (listDot.Count!=countDot)
		{
			// Removes from the end so the remaining dots keep their names and order.
			while (listDot.Count > countDot)
			{
				GameObject.Destroy(listDot[listDot.Count-1]);
				listDot.Remove(listDot[listDot.Count-1]);
			}

			while (listDot.Count < countDot)
			{
				GameObject newItem = (GameObject)GameObject.Instantiate(prefab);
				// The name is the dot's index at creation, so names match list positions.
				newItem.name		= string.Format("{0}", listDot.Count);        				
				newItem.transform.parent = transform;
				newItem.transform.localScale = new Vector3(1, 1, 1);

				UIButtonMessage uibm = newItem.GetComponent<UIButtonMessage>();
				if (uibm != null)
				{
					uibm.target = this.gameObject;
					uibm.functionName = "SwitchList";
				}

				listDot.Add(newItem);
			}

			// Dots are 21 units apart and start half the total width left of centre; 4 dots start
			// at -42, giving -42, -21, 0, 21.
			float first_x = -(listDot.Count / 2f) * 21.0f;
			for (int i = 0; i < listDot.Count; i++)
			{
				GameObject newItem = listDot[i];

				newItem.transform.localPosition = new Vector3(first_x + (i * 21), 0, 0);
			}
		}
	}

	/** Пометить какая точка должна быть активна **/
	public void SetActiveDot(int index)
	{
		for (int i = 0; i < listDot.Count; i++)
		{
			GameObject newItem = listDot[i];
			// Every dot prefab must carry a UICheckbox or this throws.
			UICheckbox cb = newItem.GetComponent<UICheckbox>();
			if (index == i) 
			{
				cb.isChecked = true;
			}
			else
			{
				cb.isChecked = false;
			}
		}
	}

	public void SwitchList(GameObject go)
	{
	}
} 
