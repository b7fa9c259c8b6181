/*
 * Base for views that lay themselves out: Update calls Arrange until an override sets isArrange.
 */
using UnityEngine;

public class GUIArranger : MonoBehaviour {
  public bool isArrange = false;

  void Start() {
  }

  void Update() {
    if (!isArrange) {
      Arrange();
    }
  }

  public virtual void Arrange() {
  }
}
