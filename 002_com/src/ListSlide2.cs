/*
 * Pages a grid by one clip-panel step per drag, with the axis picked by the grid's arrangement:
 * Vertical moves along x by the clip width, and Horizontal moves along y by the clip height. On
 * enable, EnableListSlide measures the content from the grid's child count and resets the dot row.
 * Drag then sums the last two deltas and, once they reach ±10, starts one iTween page move and
 * sets the dot for its destination. Press clears the sum so that each gesture starts fresh.
 * SlideLeft and SlideRight inject a ±10 drag on the active axis. The first page is taken to sit at
 * local 0.
 */
using UnityEngine;

public class ListSlide2 : MonoBehaviour
{
	public DotScrollList dotScroll;
	
    public Transform target;
	
	private float startPosition = 0;
	
	private Vector2 currentDelta;
	private Vector2 lastDelta = new Vector2(0,0);
	
	/// <summary>
	/// Columns times cellWidth; it serves as the content bound on both the x and the y axis.
	/// </summary>
	private float allLine; //общий размер всего списка - в пикселах
	
	private UIGrid grid;
	
	public UIPanelController _panel;
	
	private void Awake()
	{
		startPosition = 0;
		grid = target.GetComponent<UIGrid>();
	}

	public void Press(bool pressed)
	{
		currentDelta = new Vector2(0,0);
		lastDelta = new Vector2(0,0);
	}
	
	private void OnEnable()
	{
		EnableListSlide();
	}
	
	public void EnableListSlide()
	{
		float line1 = (float)grid.transform.childCount / (float)grid.maxPerLine;
		int line = Mathf.CeilToInt(line1);
		allLine = grid.cellWidth * line;
		
		// The clip panel sits on the parent object; clipRange.z is its width.
		float sizeList = transform.parent.GetComponent <UIPanel>().clipRange.z;

		int countDot = Mathf.CeilToInt(allLine/sizeList);
		if (dotScroll != null)
		{
			dotScroll.ResetupDot(countDot);
		}
		// Turns the grid's current x offset into a dot index, e.g. x -800 with a 400 page gives
		// dot 2.
		float num = ( startPosition - target.localPosition.x ) / sizeList;
		int curDot = Mathf.Abs((int)num);
		if (dotScroll != null)
		{
			dotScroll.SetActiveDot(curDot);
		}
	}

	public void Drag(Vector2 delta)
	{
		if (iTween.Count(target.gameObject) > 0) 
		return;
		currentDelta = new Vector2(lastDelta.x+delta.x, lastDelta.y+delta.y);
		lastDelta = delta;
		float sizeList = 0;
		if (grid.arrangement == UIGrid.Arrangement.Vertical)
		sizeList = transform.parent.GetComponent <UIPanel>().clipRange.z;
		if (grid.arrangement == UIGrid.Arrangement.Horizontal)
		sizeList = transform.parent.GetComponent <UIPanel>().clipRange.w;
		// The x checks run first and reset currentDelta, so after any x step the y checks below
		// see zero.
		if (currentDelta.x <= -10)
		{
			if (target.localPosition.x - sizeList > (startPosition-allLine+1) )
			{
				iTween.MoveTo(target.gameObject, iTween.Hash("position", new Vector3(target.localPosition.x-sizeList, target.localPosition.y, target.localPosition.z ), "time", 0.5f,"islocal",true));

				// Dot for the destination, e.g. from x -400 the target -800 gives (0 + 800) / 400
				// = 2.
				float num = ( startPosition - (target.localPosition.x-sizeList) ) / sizeList;
				int curDot = Mathf.Abs((int)num);
				if (dotScroll != null)
				{
					dotScroll.SetActiveDot(curDot);
				}
			}
			currentDelta = new Vector2(0,0);
			lastDelta = new Vector2(0,0);
		}
		else if (currentDelta.x >= 10)
		{
			// Rounding both sides up lets a position a fraction off the start still block a step
			// back past it.
			if (Mathf.CeilToInt(target.localPosition.x + sizeList) <=  Mathf.CeilToInt(startPosition))
			{
				iTween.MoveTo(target.gameObject, iTween.Hash("position", new Vector3( target.localPosition.x + sizeList, target.localPosition.y, target.localPosition.z), "time", 0.5f,"islocal",true));
				float num = ( startPosition - (target.localPosition.x+sizeList) ) / sizeList;
				int curDot = Mathf.Abs((int)num);
				if (dotScroll != null)
				{
					dotScroll.SetActiveDot(curDot);
				}
			}
			currentDelta = new Vector2(0,0);
			lastDelta = new Vector2(0,0);
		}
		if (currentDelta.y <= -10)
		{
			// A downward step happens only while the destination stays at or above the start: with
			// start 0 and a 400 page, 400 to 0 is allowed, but 0 to -400 is not.
			if (Mathf.CeilToInt(target.localPosition.y - sizeList) >= Mathf.CeilToInt(startPosition))
			{
				iTween.MoveTo(target.gameObject, iTween.Hash("position", new Vector3( target.localPosition.x, target.localPosition.y-sizeList, target.localPosition.z), "time", 0.5f,"islocal",true));

				float num = ( startPosition - (target.localPosition.y-sizeList) ) / sizeList;
				int curDot = Mathf.Abs((int)num);
				if (dotScroll != null)
				{
					dotScroll.SetActiveDot(curDot);
				}
			}
			currentDelta = new Vector2(0,0);
			lastDelta = new Vector2(0,0);
		}
		else if (currentDelta.y >= 10)
		{
			// An upward step happens only while y + page stays under allLine - 1: with allLine
			// 1000, the list goes 0, 400, 800, and then 1200 fails.
			if (target.localPosition.y + sizeList < (startPosition+allLine-1))
			{
				iTween.MoveTo(target.gameObject, iTween.Hash("position", new Vector3( target.localPosition.x, target.localPosition.y + sizeList, target.localPosition.z), "time", 0.5f,"islocal",true));
				// Upward pages give a negative quotient, e.g. (0 - 800) / 400 = -2, and Abs turns
				// it into dot 2.
				float num = ( startPosition - (target.localPosition.y+sizeList) ) / sizeList;
				int curDot = Mathf.Abs((int)num);
				if (dotScroll != null)
				{
					dotScroll.SetActiveDot(curDot);
				}
			}
			currentDelta = new Vector2(0,0);
			lastDelta = new Vector2(0,0);
		}
	}
	public bool SlideLeft()
	{
		// Slides only when no tween moves the list (Drag ignores the step then), and tells the
		// caller whether it did.
		if (iTween.Count(target.gameObject) == 0)
		{
			Vector2 a;
			a = new Vector2 ();
		
			if (grid.arrangement == UIGrid.Arrangement.Vertical)
			a = new Vector2(10,0);
			if (grid.arrangement == UIGrid.Arrangement.Horizontal)
			a = new Vector2(0,-10);
		
			Drag(a);
			return true;
		}
		else return false;
	}
	/// <summary>
	/// Mirrors SlideLeft: (-10,0) pushes a Vertical grid one page further along x, and (0,10)
	/// pushes a Horizontal one further up y. It returns true when a step was sent, even if Drag
	/// then finds no page to move to.
	/// </summary>
	public bool SlideRight()
	{
		if (iTween.Count(target.gameObject) == 0)
		{
			Vector2 a;
			a = new Vector2 ();
		
			if (grid.arrangement == UIGrid.Arrangement.Vertical)
			a = new Vector2(-10,0);
			if (grid.arrangement == UIGrid.Arrangement.Horizontal)
			a = new Vector2(0,10);
		
			Drag(a);
			return true;
		}
		else return false;
	}
}
