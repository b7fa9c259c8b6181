/*
 * Stretches and shifts background pieces to fit a grid. CalcRubber measures the attached UIGrid
 * and passes a width and cell height to ResetRubberSprite, which scales the rubberList targets and
 * repositions the rubberListPosition targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class RubberDeckBackground : MonoBehaviour 
{
	//для растягивания по определенному размеру стетки
	[System.Serializable]
	public class RubberList
	{
		public Transform targetRubber;
		public Vector2 offset;
        /// <summary>
        /// A zero component means that axis is not clamped.
        /// </summary>
        public Vector2 limit;
	}
    public List<RubberList> rubberList = new List<RubberList>();


	[System.Serializable]
	public class RubberListPosition
	{
		public Transform targetRubber;
		public Vector2 pivot;
		public Vector2 direct;
		public Vector2 offset;
	}
    public List<RubberListPosition> rubberListPosition = new List<RubberListPosition>();


    /// <summary>
    /// Scale per target is size plus offset, clamped by limit where it is non-zero. For example,
    /// size.x 300, offset.x 20 and limit.x 250 gives an x-scale of 250. For positions, x = size.x ×
    /// direct.x + offset.x, while y adds offset.y to the current y, so repeated calls shift y again
    /// each time.
    /// </summary>
    public void ResetRubberSprite(Vector2 size)
    {
        foreach (RubberList rubber in rubberList)
        {
            Vector3 scale = rubber.targetRubber.localScale;

            float x = size.x + rubber.offset.x;
            float y = size.y + rubber.offset.y;

            if (rubber.limit.x != 0 && rubber.limit.x < x)
            {
                x = rubber.limit.x;
            }
            if (rubber.limit.y != 0 && rubber.limit.y < y)
            {
                y = rubber.limit.y;
            }

            rubber.targetRubber.transform.localScale = new Vector3(x, y, scale.z);

        }
        foreach (RubberListPosition rubber in rubberListPosition)
        {
            Vector3 oldPos = rubber.targetRubber.transform.localPosition;
            rubber.targetRubber.transform.localPosition = new Vector3(size.x * rubber.direct.x + rubber.offset.x,
                                                                      oldPos.y + rubber.offset.y,
                                                                      oldPos.z);
        }
    }

    //Метод динамически рассчитывающий grid
    //входные параметры нет.
    public float CalcRubber()
    {
        UIGrid grid = GetComponent<UIGrid>();
        if (grid != null)
        {
            // A maxPerLine of 0 counts as 1. For example, 7 children with maxPerLine 3 gives 2.33,
            // rounded up to 3, so width = 3 × cellWidth.
            float divider = (float)grid.transform.childCount / (grid.maxPerLine == 0 ? 1 : grid.maxPerLine);
            int partCount = Mathf.CeilToInt(divider);

            float width = grid.cellWidth * partCount;

            ResetRubberSprite(new Vector2(width, grid.cellHeight));
            return width;
        }
        // Without a UIGrid, nothing is resized.
        return 0.0f;
    }
 }
