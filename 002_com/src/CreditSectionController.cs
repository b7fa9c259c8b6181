/*
 * One credits section: its title label and a column of name labels cloned from NameLabelPrefab.
 */
using UnityEngine;
using System;

public class CreditSectionController : MonoBehaviour {
  public UILabel sectionLabel;
  public GameObject NameLabelPrefab;
  public int rowsNum = 0;

    void Start () {
        
    }



    public void addNameLabel( string nameText)
    {
        GameObject newName = UnityEngine.Object.Instantiate(NameLabelPrefab) as GameObject;
        UILabel label = newName.GetComponent<UILabel>();
        newName.transform.parent = this.gameObject.transform;
        label.MakePixelPerfect();
        // Names stack 30 units apart, starting 50 below the title: rows 0, 1 and 2 sit at -50, -80
        // and -110.
        newName.transform.localPosition = new Vector3(0, -50 - 30*rowsNum, 0);
        label.text = nameText;
        rowsNum++;
      
    }
}
