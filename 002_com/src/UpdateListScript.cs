/*
 * Unity behaviour that fills a list widget with card sprite names when a button is clicked. Awake
 * subscribes to the button's Click event and the list's UpdatingItem event. Each click builds ten
 * names and hands them to the list, and the list then calls back once per item so the name is set
 * on that item's card sprite. The first click also removes whatever children the grid held before.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UpdateListScript : MonoBehaviour
{
    public UIButtonController button;
    public UIListHelper list;
    bool _first = true;

    /// <summary>
    /// Handlers are attached only here, so both references must be assigned before Awake runs. A
    /// null reference just skips that subscription.
    /// </summary>
    void Awake()
    {
        if (button != null)
        {
            button.Click += HandleButtonClick;
        }

        if (list != null)
        {
            list.UpdatingItem += HandleListUpdatingItem;
        }
    }

    private void HandleListUpdatingItem(object sender, UIListHelper.UpdateItemArgs e)
    {
        SmallInfoCardController card = e.Item.GetComponent<SmallInfoCardController>();
        // Content is expected to be one of the name strings passed to UpdateItems; anything else
        // becomes null.
        string s = e.Content as string;
        if (card != null)
        {
            card.cardSprite.spriteName = s;
        }
    }

    void HandleButtonClick(object sender, EventArgs e)
    {
        if (list != null)
        {
            // Only the first click clears the grid. After that _first stays false, so later clicks
            // go straight to building names.
            if (_first && list.grid != null)
            {
                // The children are collected first and destroyed in a second loop, rather than
                // destroyed inside the transform enumeration.
                List<Transform> destroyList = new List<Transform>();
                foreach (Transform t in list.grid.transform)
                {
                    destroyList.Add(t);
                }

                foreach (Transform t in destroyList)
                {
                    GameObject.Destroy(t.gameObject);
                }
                _first = false;
            }

            // The ten names cycle through five sprites by i % 5. Indices 0 and 5 get Crit_tower,
            // and indices 4 and 9 get AOE_tower.
            String[] s = new String[10];
            for (int i = 0; i < s.Length; i++)
            {
                switch (i % 5)
                {
                    case 0:
                        s[i] = "Crit_tower";
                        break;
                    case 1:
                        s[i] = "Poison_tower";
                        break;
                    case 2:
                        s[i] = "Air_tower";
                        break;
                    case 3:
                        s[i] = "Cone_tower";
                        break;
                    case 4:
                        s[i] = "AOE_tower";
                        break;
                }
            }

            list.UpdateItems(s);
        }
    }
}
