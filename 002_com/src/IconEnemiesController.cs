/*
 * Shows a row of enemy icons named by sprite, plus a hint for the icon under the pointer or being
 * pressed. Assigning Icons reuses existing icon objects and creates any extra ones, with hover and
 * press messages wired back to this object. It then hides or destroys the surplus, depending on
 * caching, and lays out the visible icons. Start pushes the inspector-set array through the
 * setter, so the first row is built the same way.
 */
using UnityEngine;
using System.Collections.Generic;

public class IconEnemiesController : MonoBehaviour
{
    public GameObject waveIconPrefab;
    public float space;
    public Transform hint;
    public UILabel hintLabel;
    public UISprite hintBackground;

    public bool caching = true;

    private List<WaveIconController> _waveIcons = new List<WaveIconController>();
    private float _iconWidth;

    public string[] icons;

    public string[] Icons
    {
        get { return icons; }

        set
        {
            // Null becomes an empty array, which hides or removes every icon.
            icons = value ?? new string[0];
            OnSetIcons();
        }
    }

    void Awake()
    {
        // Read in Awake so the width is ready before Start first lays out the icons.
        _iconWidth = waveIconPrefab.GetComponent<WaveIconController>().width;
        hintLabel.enabled = false;
        hintBackground.enabled = false;
    }

    void Start()
    {
        Icons = icons;
    }

    private void OnSetIcons()
    {
        WaveIconController iconController;

        for (int i = 0; i < icons.Length; i++)
        {
            if (i >= _waveIcons.Count)
            {
                iconController = ((GameObject)Instantiate(waveIconPrefab)).GetComponent<WaveIconController>();
                iconController.transform.parent = transform;
                iconController.transform.localScale = iconController.transform.lossyScale;
                // Four message components: mouse over and press show the hint, mouse out and
                // release hide it, and each passes the icon object to the handler.
                UIButtonMessage msg = iconController.gameObject.AddComponent<UIButtonMessage>();
                msg.target = gameObject;
                msg.trigger = UIButtonMessage.Trigger.OnMouseOver;
                msg.functionName = "OnHintShow";
                msg = iconController.gameObject.AddComponent<UIButtonMessage>();
                msg.target = gameObject;
                msg.trigger = UIButtonMessage.Trigger.OnMouseOut;
                msg.functionName = "OnHintHide";
                msg = iconController.gameObject.AddComponent<UIButtonMessage>();
                msg.target = gameObject;
                msg.trigger = UIButtonMessage.Trigger.OnPress;
                msg.functionName = "OnHintShow";
                msg = iconController.gameObject.AddComponent<UIButtonMessage>();
                msg.target = gameObject;
                msg.trigger = UIButtonMessage.Trigger.OnRelease;
                msg.functionName = "OnHintHide";
                _waveIcons.Add(iconController);
            }
            else
                iconController = _waveIcons[i];

            iconController.IsVisible = true;
            iconController.sprite.spriteName = icons[i];
        }

        // With caching, surplus icons stay in the list, hidden, for reuse. Otherwise they are
        // destroyed from the end until the list matches the array.
        if (caching)
        {
            for (int i = icons.Length; i < _waveIcons.Count; i++)
                _waveIcons[i].IsVisible = false;
        }
        else
        {
            while (icons.Length < _waveIcons.Count)
            {
                iconController = _waveIcons[_waveIcons.Count - 1];
                Destroy(iconController.gameObject);
                _waveIcons.RemoveAt(_waveIcons.Count - 1);
            }
        }

        RepositionIcons();
    }

    private void RepositionIcons()
    {
        WaveIconController iconController;
        // Visible icons are packed from the left with no gaps: width 40 and space 10 give x
        // positions 20, 70 and 120.
        Vector3 pos = new Vector3(_iconWidth/2,0,0);
        for (int i = 0; i < _waveIcons.Count; i++)
        {
            iconController = _waveIcons[i];
            if (iconController.IsVisible)
            {
                iconController.transform.localPosition = pos;
                pos += new Vector3(_iconWidth + space,0,0);
            }
        }
    }

    private void OnHintShow(GameObject go)
    {
      hint.localPosition = go.transform.localPosition;
      hintLabel.enabled = true;
      string creepIcon = go.GetComponent<WaveIconController>().sprite.spriteName;
      // The hint text key is built from the sprite name, so a sprite named grass gives
      // #CREEP_GRASS_HINT.
      hintLabel.text = Localization.instance.Get("#CREEP_" + creepIcon.ToUpper() + "_HINT");
      hintBackground.enabled = true;
    }

    private void OnHintHide(GameObject go)
    {
        hintLabel.enabled = false;
        hintBackground.enabled = false;
    }
}
