/*
 * On start, gives the assigned IconEnemiesController a fixed list of twelve icon names; nothing
 * happens when none is assigned.
 */
using UnityEngine;

public class TestIconEnemiesController : MonoBehaviour {

    public IconEnemiesController target;

	void Start () {
        if( target != null ) {
            target.Icons = new string[] { "Boss", "Carrier", "Fast", "Immune", "Large",
                "Medium", "Small", "Mage", "Medium_Fly","Stealth","Swarm", "Swarm_Fly" };

        }
	}
}
