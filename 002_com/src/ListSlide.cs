/*
 * Pages a child grid named "Grid" sideways by one clip-panel width at a time, keeping a dot row
 * and left/right buttons in step with the page shown. Awake records the grid's resting x as the
 * first page and reads the page width from the panel's clip size. UpdateSlide recomputes the
 * content width and dot count, clamps the position, and refreshes the dot and the buttons; it also
 * runs whenever the list helper reports a count change. Drag, fed by pointer drags or by
 * SlideLeft/SlideRight, starts an iTween move of exactly one page, sets the destination dot at
 * once, and names CheckButtons as the tween's completion message.
 */
using UnityEngine;

public class ListSlide : MonoBehaviour
{
	public DotScrollList dotScroll;
	
	public UIListHelper listHelper;
	public GameObject leftButton;
	public GameObject rightButton;
	
    private Transform target;
	
	private UIButtonController _leftBtn;
	private UIButtonController _rightBtn;
	
	private float startPosition = 0;
	/// <summary>
	/// Minimum summed drag before one page step fires. SlideLeft and SlideRight send exactly this
	/// much, which fires a step when no leftover delta from an earlier drag is pending.
	/// </summary>
	private float deltaStep = 10;
	
	private Vector2 currentDelta;
	private Vector2 lastDelta = new Vector2(0,0);
	
	private float sizeList = 0; //размер окна карты - в пикселах
	private float allLine; //общий размер всего списка - в пикселах
	
	private UIGrid grid;
	private int countDot;
	
	private void Awake()
	{
		target = gameObject.transform.FindChild("Grid");
		
		_leftBtn = leftButton.GetComponent<UIButtonController>();
		_rightBtn = rightButton.GetComponent<UIButtonController>();
		
		// The grid's x at startup is taken as the first page; every later bound and dot index is
		// measured from it.
		startPosition = target.localPosition.x;
		
		ShowLeftButton(false);
		ShowRightButton(false);
		
		grid = target.GetComponent<UIGrid>();
		
		if (listHelper == null)
		{
			listHelper = GetComponent<UIListHelper>();
		}
		
		if (listHelper != null)
		{
			listHelper.CountChanged += HandleListHelperCountChanged;
		}
		
		// clipRange.z is the clip width, used as one page; the dot and limit math divides by it,
		// so it must be nonzero.
		sizeList = GetComponent <UIPanel>().clipRange.z;
	}
	
	private void HandleListHelperCountChanged(object sender, System.EventArgs e)
	{
		if (enabled)
		{
			UpdateSlide();
		}
	}

	public void Press(bool pressed)
	{
	}
	
	public void Scroll(float delta)
	{
	}
	
	public void ResetPosition()
	{
		target.transform.localPosition = new Vector3( startPosition, target.transform.localPosition.y, target.transform.localPosition.z);
		UpdateSlide();
	}
	
	public void UpdateSlide()
	{
		CalcAllLine();
		CalcDotsCount();
		CheckLimit();
		SetCurrentActiveDot();
		CheckButtons();
	}
	
	public void SlideLeft()
	{
		Vector2 a = new Vector2(deltaStep,0);
		Drag(a);
	}
	
	public void SlideRight()
	{
		Vector2 a = new Vector2(-deltaStep,0);
		Drag(a);
	}
	
	public void Drag(Vector2 delta)
	{
		//если список движется, то другие команды игнорим
		if (iTween.Count(target.gameObject) > 0) return;
		// Only the previous and the current delta are summed, so a slow drag whose two consecutive
		// deltas together stay under deltaStep never pages.
		currentDelta = new Vector2(lastDelta.x+delta.x, lastDelta.y+delta.y);
		lastDelta = delta;
		if (currentDelta.x <= -deltaStep || currentDelta.x >= deltaStep)
		{
			int d = Mathf.CeilToInt(currentDelta.x/Mathf.Abs(currentDelta.x));
			// Worked example with start 0, sizeList 400 and allLine 1000: moving left goes 0,
			// -400, -800, and then stops because -1200 > -999 fails; moving right is allowed only
			// while x + 400 still lands at or before the start.
			if ( d<0 ? target.localPosition.x - sizeList > (startPosition-allLine+1) : Mathf.CeilToInt(target.localPosition.x + sizeList) <=  Mathf.CeilToInt(startPosition))
			{
				iTween.MoveTo(target.gameObject, iTween.Hash("position", new Vector3( target.localPosition.x + d*sizeList, target.localPosition.y, target.localPosition.z), "time", 0.5f,"islocal",true, "onComplete", "CheckButtons"));
				if (dotScroll != null)
				{
					// Dot for the destination, not the current spot, e.g. (0 - (-800)) / 400 = 2.
					float num = ( startPosition - (target.localPosition.x + d*sizeList) ) / sizeList;
					int curDot = Mathf.Abs((int)num);
					dotScroll.SetActiveDot(curDot);
				}
				if (d<0 && rightButton!=null)
				{
					// Looks two pages ahead because the tween has only just started: at x -400 the
					// target is -800, and -1200 < -999 means no page lies past it.
					if (target.localPosition.x - sizeList*2 < (startPosition-allLine+1)) ShowRightButton(false);
					ShowLeftButton(true);
				}
				else if (leftButton!=null)
				{
					if (Mathf.CeilToInt(target.localPosition.x + sizeList) ==  Mathf.CeilToInt(startPosition)) ShowLeftButton(false);
					ShowRightButton(true);
				}
			}
			// Cleared whether or not a move happened, so a drag against an edge is dropped rather
			// than carried into the next drag.
			currentDelta = new Vector2(0,0);
			lastDelta = new Vector2(0,0);
		}
	}
	
	private void SetCurrentActiveDot()
	{
		if (dotScroll != null)
		{
			float num = ( startPosition - target.localPosition.x ) / sizeList;
			int curDot = Mathf.Abs((int)num);
			dotScroll.SetActiveDot(curDot);
		}
	}
	
	private void CalcAllLine()
	{
		// Columns are the item count over maxPerLine, rounded up; e.g. 7 items at 2 per line give
		// 4 columns of cellWidth.
		float lineF = (float)listHelper.Items.Count / (float)grid.maxPerLine;
		int lineI = Mathf.CeilToInt(lineF);
		allLine = grid.cellWidth * lineI;
	}
	
	private void CalcDotsCount()
	{
		if (dotScroll != null)
		{
			countDot = Mathf.CeilToInt(allLine/sizeList);
            // A single page is sent as 0 instead of 1.
            dotScroll.ResetupDot( (countDot == 1) ? 0 : countDot);
		}
	}
	
	private void CheckLimit()
	{
		//если список пуст или содержимое списка меньше одного окна видимости, то возвращаемся в самое начало
		if ( allLine == 0 ) target.localPosition = new Vector3( startPosition, target.localPosition.y, target.localPosition.z );
		else if ( allLine <= Mathf.Abs(target.localPosition.x - startPosition))
		{
			// Walks page by page from the start until a page begins at or past allLine, then steps
			// back one to land on the last page's start: with allLine 1000 and 400-wide pages it
			// reaches -1200 and settles at -800.
			int n = 0;
			float lX = startPosition;
			while (allLine > Mathf.Abs(lX-startPosition))
			{
				n++;
				lX = lX - sizeList;
			}
			n--; lX = lX + sizeList;
			target.localPosition = new Vector3(lX, target.localPosition.y, target.localPosition.z);
		}
	}

	private void CheckButtons()
	{
		if (leftButton != null)
		{
			// Rounding both sides up lets a position a fraction off the start still count as the
			// first page.
			if (Mathf.CeilToInt(target.localPosition.x) == Mathf.CeilToInt(startPosition) || allLine==0) ShowLeftButton(false);
			else ShowLeftButton(true);
		}
	
		if (rightButton != null)
		{
			if ( target.localPosition.x - sizeList < (startPosition-allLine+1) || allLine==0) ShowRightButton(false);
			else ShowRightButton(true);
		}
	}
	
	private void ShowLeftButton(bool t)
	{
		// Prefers the controller's IsVisible; without a controller, it toggles the whole button
		// object.
		if (_leftBtn) _leftBtn.IsVisible = t;
		else leftButton.SetActiveRecursively(t);
	}
	
	private void ShowRightButton(bool t)
	{
		if (_rightBtn) _rightBtn.IsVisible = t;
		else rightButton.SetActiveRecursively(t);
	}
}
