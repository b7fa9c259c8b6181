using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.core;

namespace com.fenbenix.td.achieve {
  /// <summary>
  /// Empty Start and Update carry no behaviour.
  /// </summary>
  public class BaseAchieveEntity : AchieveSL  {

    // Use this for initialization
    void Start () {
  
    }
  
    // Update is called once per frame
    void Update () {
  
    }
  }
}
