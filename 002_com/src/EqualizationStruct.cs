/*
 * Lays out a row of UI elements centred on x = 0, with a fixed gap of range between neighbours.
 * ResetupPosition measures each entry as either a label's printed width or a sprite's x scale. It
 * sums those widths plus one gap per neighbour pair, then places each element at the running
 * position, shifted by its pivot so the left edge lands on its slot. It runs once in Start and can
 * be called again after text or sprites change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EqualizationStruct : MonoBehaviour
{
    private class Correction
    {
        public float size;
        public float pivotChange;
    }

    [Serializable]
    public class StructElements
    {
        /// <summary>
        /// The object that gets moved.
        /// </summary>
        public GameObject elements;

        /// <summary>
        /// An optional object that is measured instead of elements when set.
        /// </summary>
        public GameObject target;
    }

    public float range = 1;
    public List<StructElements> structElements = new List<StructElements>();

    /// <summary>
    /// Scratch list holding one width and pivot shift per measured entry; it is cleared after each
    /// layout.
    /// </summary>
    private List<Correction> _correct = new List<Correction>();

    public void ResetupPosition()
    {
        float lenght = 0;

        for (int i=0; i<structElements.Count; i++)
        {
            GameObject str;
            if (structElements[i].target != null)
            {
                str = structElements[i].target;
            }
            else
            {
                str = structElements[i].elements;
            }

            UILabel uiLabel = str.GetComponent<UILabel>();
            if (uiLabel != null)
            {
                float size = TextUtils.GetPrintedWidth(uiLabel);
                lenght += size;
                Correction c = new Correction();
                c.size = size;
                c.pivotChange = GetActualCorrection(uiLabel, size);
                _correct.Add(c);

            }

            UISprite spriteScript = str.GetComponent<UISprite>();
            if (spriteScript != null)
            {
                float size = spriteScript.transform.localScale.x;
                lenght += size;
                Correction c = new Correction();
                c.size = size;
                c.pivotChange = GetActualCorrection(spriteScript, size);
                _correct.Add(c);
            }
            
        }

        // For example, widths 40 and 20 with range 1 give 61, so the first slot starts at -30.5
        // and the second at -30.5 + 40 + 1 = 10.5.
        lenght += range*(structElements.Count - 1);
        float middleLeft = -(lenght/2);
        
        for (int i=0; i<structElements.Count; i++)
        {
            GameObject element = structElements[i].elements;
            Vector3 vector = element.transform.localPosition;
            element.transform.localPosition = new Vector3(middleLeft + _correct[i].pivotChange, vector.y, vector.z);
            middleLeft += _correct[i].size + range;
        }

        _correct.Clear();
    }

    private void Start()
    {
        ResetupPosition();
    }

    public float GetActualCorrection(UIWidget widget, float size)
    {
        if (widget != null)
        {
            // Left pivots need no shift, right pivots shift by the full width, and any other pivot
            // shifts by half the width, so the widget's left edge sits at the slot start.
            if (widget.pivot == UIWidget.Pivot.BottomLeft || widget.pivot == UIWidget.Pivot.Left || widget.pivot == UIWidget.Pivot.TopLeft)
            {
                return 0;
            }
            if (widget.pivot == UIWidget.Pivot.BottomRight || widget.pivot == UIWidget.Pivot.Right || widget.pivot == UIWidget.Pivot.TopRight)
            {
                return size;
            }

            return size/2;
        }
            
        return 0;
    }

}
