using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one item (an instance of itemPrefab under the grid) per content object. UpdateItems
/// reuses the existing items in order, creates the missing ones, removes the surplus ones, and
/// lets listeners fill each item through UpdatingItem.
/// </summary>
public class UIListHelper : MonoBehaviour
{
    /// <summary>
    /// Item being filled with its content; IsNew is true when the item was just created (so the
    /// listener can hook its events once).
    /// </summary>
    public class UpdateItemArgs : EventArgs
    {
        public UpdateItemArgs(GameObject item, object content, bool isNew)
        {
            Item = item;
            Content = content;
            IsNew = isNew;
        }

        public GameObject Item { get; private set; }
        public object Content { get; private set; }
        public bool IsNew { get; private set; }
    }

    public event EventHandler CountChanged;
    public event EventHandler<UpdateItemArgs> UpdatingItem;

    public GameObject itemPrefab;
    public UIGrid grid;
    /// <summary>
    /// Items are named namePrefix plus their zero-padded index, so a sorted grid keeps the order.
    /// </summary>
    public string namePrefix = "Item";

    private readonly List<GameObject> _items = new List<GameObject>();

    public List<GameObject> Items
    {
        get { return _items; }
    }

    private void Awake()
    {
        if (grid == null) {
            grid = GetComponentInChildren<UIGrid>();
        }
    }

    public void UpdateItems(object[] contents)
    {
        if (contents == null) {
            contents = new object[0];
        }
        int oldCount = _items.Count;
        GameObject parent = grid != null ? grid.gameObject : gameObject;

        for (int i = 0; i < contents.Length; i++) {
            bool isNew = i >= _items.Count;
            GameObject item;
            if (isNew) {
                item = NGUITools.AddChild(parent, itemPrefab);
                _items.Add(item);
            }
            else {
                item = _items[i];
            }
            item.name = namePrefix + i.ToString("000");
            if (UpdatingItem != null) {
                UpdatingItem(this, new UpdateItemArgs(item, contents[i], isNew));
            }
        }

        // Surplus items are taken out of the grid at once (Destroy only acts at the end of the
        // frame), so the reposition below sees only the live ones.
        for (int i = _items.Count - 1; i >= contents.Length; i--) {
            GameObject item = _items[i];
            _items.RemoveAt(i);
            if (item != null) {
                item.transform.parent = null;
                Destroy(item);
            }
        }

        if (grid != null) {
            grid.Reposition();
        }
        if (oldCount != _items.Count && CountChanged != null) {
            CountChanged(this, EventArgs.Empty);
        }
    }
}
