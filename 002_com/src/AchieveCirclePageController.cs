/*
 * Shows or hides the actived sprite to mark this circle as on or off, and leaves the circle sprite
 * untouched.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.level;

public class AchieveCirclePageController : MonoBehaviour
{
    public UISprite circle;
    public UISprite actived;

    void Awake()
    {
    }

    public void Activate()
    {
        actived.enabled = true;
    }

    public void Deactivate()
    {
        actived.enabled = false;
    }
}
