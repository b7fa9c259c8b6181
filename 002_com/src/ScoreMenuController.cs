/*
 * Keeps a background sized to the screen and acts as a radio group for three score tabs.
 */
using UnityEngine;

public class ScoreMenuController : MonoBehaviour 
{
    public UICheckbox friendsTab;
    public UICheckbox worldTab;
    public UICheckbox mapTab;
    public GameObject bg;
    
    public float dy = 144;
    public float scaleX = 854;

    void Start()
    {
        bg.transform.localScale = new Vector3(scaleX, Screen.height - dy, 1);
    }

    void Update()
    {
        // Repeated every frame, so the background follows screen height changes; it is scaleX wide
        // and dy shorter than the screen.
        bg.transform.localScale = new Vector3(scaleX, Screen.height - dy, 1);
    }

    /// <summary>
    /// Unchecks all three tabs first, then checks the one matching the clicked object's name; an
    /// unknown name leaves all three unchecked.
    /// </summary>
    public void OnClickTabHandler(GameObject go)
    {
        friendsTab.isChecked = false;
        worldTab.isChecked = false;
        mapTab.isChecked = false;

        if(go.name=="FriendsTab")
        {
            friendsTab.isChecked = true;
        }
        else if (go.name=="WorldTab")
        {
            worldTab.isChecked = true;
        }
        else if (go.name=="MapsTab")
        {
            mapTab.isChecked = true;
        }
    }
}
