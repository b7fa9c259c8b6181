/*
 * Shows a tinted overlay with hint arrows and an unlock popup. ShowHints reads the arrow list for
 * a screen key from ResourceManager.Instance.Hints and builds one arrow prefab per entry. Each
 * arrow is a chain of dots running back from its end point toward its start, fading in one after
 * another, plus two text labels. CloseHint destroys those arrows. HashArrow builds the same arrows
 * ahead of time, names them by screen key and keeps them, and ShowHashHint later switches them on
 * by name. The tint sprite and its collider are always toggled together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.hints;

/// <summary>
/// оверлей для отображения подсказок к элементам
/// </summary>
public class HintManager : BaseMediator
{
	/// <summary>
	/// Dims the screen and, with its collider enabled, catches clicks while a hint or popup is up;
	/// Awake, CloseHint and CloseUnlockHint hide it again.
	/// </summary>
	public UISprite tint;
	public LockVisibleArray[] lockArray;
	public GameObject arrowPref;
	/// <summary>
	/// Fade duration given to each dot built by HashArrow.
	/// </summary>
	private float SpeedAnim = 0.01f;
	/// <summary>
	/// Seconds over which the dots of one arrow appear; each dot's delay is scaled into the range 0
	/// to ArrowTime.
	/// </summary>
	private float ArrowTime = 1f;
	/// <summary>
	/// Arrows made by ShowHints; CloseHint empties this list and destroys each one.
	/// </summary>
	private List<GameObject> _currentHints = new List<GameObject>();
	/// <summary>
	/// Arrows made by HashArrow, each named after its screen key; ShowHashHint finds them by that
	/// name, and nothing here destroys them.
	/// </summary>
	private List<GameObject> _hashHints = new List<GameObject>();
	
	/// <summary>
	/// Popup from the latest CreateUnlockHint call; CloseUnlockHint destroys only this one.
	/// </summary>
	private GameObject currentUnlockHint;
	private bool _hintIsHidden = true;
	public bool HintIsHidden
	{
		get { return _hintIsHidden; }
	}
	
	private HintsSL _hintsSL;
	/// <summary>
	/// Fixed 1024 by 768 size; arrow roots are moved left and down by half of it.
	/// </summary>
	private Vector2 sizeView;
	public GameObject hintUnlockPref;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before Awake and after destruction.
	/// </summary>
	public static HintManager Instance;

	/// <summary>
	/// Reads hint data from ResourceManager.Instance, so that instance must already exist when this
	/// runs.
	/// </summary>
	public override void Awake()
	{
		Instance = this;
		base.Awake();
		tint.enabled = false;
		tint.collider.enabled = false;
		_hintsSL = ResourceManager.Instance.Hints;
		sizeView = new Vector2(1024, 768);
	}

	public override void Start()
	{
		base.Start();
	}

	public void ShowUnlockScreen(UnlockScreen element)
	{
	}

	/// <summary>
	/// Turns the tint on and plays its tween, then creates the popup as a child of this object. It
	/// points the OK button's message target at this object and fills the top and bottom labels.
	/// </summary>
	public void CreateUnlockHint(string imageKey, string bigText, string smallText)	//Создает подсказку
	{
		//tween show
		tint.enabled = true;
		tint.collider.enabled = true;
		tint.GetComponent<UITweenContainer>().Play(false);
		
		currentUnlockHint = (GameObject) Instantiate(hintUnlockPref);
		currentUnlockHint.transform.parent = transform;
		currentUnlockHint.transform.localPosition = new Vector3(0,0,-488);
		currentUnlockHint.transform.localScale = new Vector3(1,1,1);
		
		//set screen settings

		UIButtonMessage btn = currentUnlockHint.transform.FindChild("OkBtn").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		
		UILabel label1 = currentUnlockHint.transform.FindChild("Top_label").GetComponent<UILabel>();
		label1.text = bigText;
		
		UILabel label2 = currentUnlockHint.transform.FindChild("Bot_label").GetComponent<UILabel>();
		label2.text = smallText;
	}

	/// <summary>
	/// Leaves _hintIsHidden and any arrow hints unchanged.
	/// </summary>
	public void CloseUnlockHint()
	{
		Destroy(currentUnlockHint);
		tint.enabled = false;
		tint.collider.enabled = false;
	}

	public void CloseHint()
	{
		tint.enabled = false;
		tint.collider.enabled = false;
		// Removes from the end so no elements shift; the list is empty afterwards.
		while (_currentHints.Count > 0)
		{
			GameObject go = _currentHints[_currentHints.Count-1];
			_currentHints.RemoveAt(_currentHints.Count-1);
			Destroy(go);
		}
		_hintIsHidden = true;
	}

	/// <summary>
	/// Calling this again without CloseHint adds more arrows to _currentHints. If the entry sets
	/// neither steps nor vectorSteps, only the end dot is drawn.
	/// </summary>
	public void ShowHints(string keyScreen)
	{
		tint.enabled = true;
		tint.collider.enabled = true;
		tint.GetComponent<UITweenContainer>().Play(false);

		_hintIsHidden = false;

		ScreenHintsSL sh =  _hintsSL.GetHintWithKey(keyScreen);

		for (int i = 0; i < sh.hint.Length; i++)
		{
			HintArrowSL hintArrowSL = sh.hint[i];

			GameObject hint = (GameObject) Instantiate(arrowPref);
			hint.transform.parent = transform;
			hint.transform.localPosition = new Vector3(-sizeView.x/2, -sizeView.y/2, 0);
			hint.transform.localRotation = Quaternion.identity;
			hint.transform.localScale = new Vector3(1, 1, 1);
			_currentHints.Add(hint);

			Vector2 start = new Vector2(hintArrowSL.coords.startX, hintArrowSL.coords.startY);
			Vector2 end = new Vector2(hintArrowSL.coords.endX, hintArrowSL.coords.endY);
			Vector2 A = new Vector2(end.x - start.x, end.y - start.y);

			GameObject dot = hint.transform.FindChild("dot").gameObject;
			dot.transform.localPosition = new Vector3(end.x, end.y, -1);
			dot.transform.localScale = new Vector3(6, 7, 1);
			// The end dot starts fading in after 0.1 s.
			StartCoroutine(StartAnim(0.1f, dot));

			if (hintArrowSL.coords.steps != 0)
			{
				for (int j = 1; j < hintArrowSL.coords.steps; j++)
				{
					// Each copy takes the end dot's state at this moment; copies get z 0, while
					// the end dot stays at z -1.
					GameObject dot2 = (GameObject) Instantiate(dot);
					dot2.transform.parent = hint.transform;
					// Dot j sits j/steps of the way back from end toward start, in the hint's own
					// coordinates as the end dot. For example, with end 500, start 100 and steps 4,
					// dot 1 lands at 500 - 400/4*1 = 400 on x. Only steps-1 extra dots are made,
					// because the end dot already exists.
					dot2.transform.localPosition = new Vector3(end.x - A.x/hintArrowSL.coords.steps*j, end.y - A.y/hintArrowSL.coords.steps*j, 0);
					dot2.transform.localRotation = Quaternion.identity;
					dot2.transform.localScale = new Vector3(6, 7, 1);
				}
			}
			else if (hintArrowSL.coords.vectorSteps != 0)
			{
				// Steps from the end toward the start by vectorSteps each pass, until within
				// vectorSteps of the start. With end (300,0), start (0,0) and vectorSteps 100,
				// dots are placed at x 200 and x 100. At 100 the distance is not greater than 100,
				// so the loop stops.
				Vector2 pos = end;
				A.Normalize();
				int steps = 0;
				float distance = Vector2.Distance(end, start);
				while (Vector2.Distance(pos, start) > hintArrowSL.coords.vectorSteps)
				{
					Vector2 newPos = pos - A*hintArrowSL.coords.vectorSteps;
					pos = newPos;
					steps += 1;
					GameObject dot2 = (GameObject) Instantiate(dot);
					dot2.transform.parent = hint.transform;
					dot2.transform.localScale = new Vector3(6, 7, 1);
					dot2.transform.localPosition = new Vector3(newPos.x, newPos.y, 0);
					dot2.transform.localRotation = Quaternion.identity;
					// The delay grows as the dot nears the start. In the example above, the delays
					// are 1 - 200/300 ≈ 0.33 s and 1 - 100/300 ≈ 0.67 s.
					float timeAnim = ArrowTime - (Vector2.Distance(pos, start)/distance)*ArrowTime;
					StartCoroutine(StartAnim(timeAnim, dot2));
				}
			}

			GameObject text = hint.transform.FindChild("BigText").gameObject;
			text.transform.localPosition = new Vector3(hintArrowSL.text.x,hintArrowSL.text.y,0);
			UILabel uiLabelText = text.GetComponent<UILabel>();
			// Only the exact strings "Right" and "Center" are matched; any other value gives
			// TopLeft, and a null aligment throws here.
			if (hintArrowSL.text.aligment.Equals("Right")) { uiLabelText.pivot = UIWidget.Pivot.TopRight;}
			else if (hintArrowSL.text.aligment.Equals("Center")) { uiLabelText.pivot = UIWidget.Pivot.Top;}
			else uiLabelText.pivot = UIWidget.Pivot.TopLeft;
			uiLabelText.lineWidth = hintArrowSL.text.max;
			uiLabelText.text = hintArrowSL.text.bigText;

			GameObject text2 = hint.transform.FindChild("SmallText").gameObject;
			// The small text sits 30 units below the big text and uses the same pivot and line
			// width.
			text2.transform.localPosition = new Vector3(hintArrowSL.text.x,hintArrowSL.text.y-30,0);
			UILabel uiLabelText2 = text2.GetComponent<UILabel>();
			if (hintArrowSL.text.aligment.Equals("Right")) { uiLabelText2.pivot = UIWidget.Pivot.TopRight;}
			else if (hintArrowSL.text.aligment.Equals("Center")) { uiLabelText2.pivot = UIWidget.Pivot.Top;}
			else uiLabelText2.pivot = UIWidget.Pivot.TopLeft;
			uiLabelText2.lineWidth = hintArrowSL.text.max;
			uiLabelText2.text = hintArrowSL.text.smallText;
		}
	}

	/// <summary>
	/// After the delay, adds a TweenColor whose from color has zero alpha and whose to color has
	/// the same RGB with alpha set.
	/// </summary>
	IEnumerator StartAnim(float delay, GameObject go)
	{
		yield return new WaitForSeconds(delay);
		TweenColor tc = go.AddComponent<TweenColor>();
		tc.from = new Color(255,255,255,0);
		tc.to = new Color(255,255,255,255);
	}

	/// <summary>
	/// Builds the same arrows as ShowHints but names them by keyScreen and keeps them in
	/// _hashHints. It does not start coroutines. Instead it writes a duration and delay into the
	/// first color tween of each dot's UITweenContainer, so ShowHashHint can replay them.
	/// </summary>
	private void HashArrow(string keyScreen)
	{
		ScreenHintsSL sh =  _hintsSL.GetHintWithKey(keyScreen);

		for (int i = 0; i < sh.hint.Length; i++)
		{
			HintArrowSL hintArrowSL = sh.hint[i];

			GameObject hint = (GameObject) Instantiate(arrowPref);
			hint.name = keyScreen;
			hint.transform.parent = transform;
			hint.transform.localPosition = new Vector3(-sizeView.x/2, -sizeView.y/2, 0);
			hint.transform.localRotation = Quaternion.identity;
			hint.transform.localScale = new Vector3(1, 1, 1);
			_hashHints.Add(hint);

			Vector2 start = new Vector2(hintArrowSL.coords.startX, hintArrowSL.coords.startY);
			Vector2 end = new Vector2(hintArrowSL.coords.endX, hintArrowSL.coords.endY);
			// Held as a float so ArrowTime/steps below is a float division.
			float steps = 1;

			Vector2 A = new Vector2(end.x - start.x, end.y - start.y);

			GameObject dot = hint.transform.FindChild("dot").gameObject;
			dot.transform.localPosition = new Vector3(end.x, end.y, -1);
			dot.transform.localScale = new Vector3(6, 7, 1);
			UITweenContainer tweenCont = dot.GetComponent<UITweenContainer>();
			// Requires the dot prefab to carry a UITweenContainer with at least one color tween.
			tweenCont.colorTweens[0].duration = SpeedAnim;
			tweenCont.colorTweens[0].delay = 0;

			if (hintArrowSL.coords.steps != 0)
			{
				steps = hintArrowSL.coords.steps;
				for (int j = 1; j < hintArrowSL.coords.steps; j++)
				{
					GameObject dot2 = (GameObject) Instantiate(dot);
					dot2.transform.parent = hint.transform;
					// Unlike ShowHints, these dot positions are also moved left and down by half
					// of sizeView.
					dot2.transform.localPosition = new Vector3(end.x - A.x/hintArrowSL.coords.steps*j - sizeView.x/2, end.y - A.y/hintArrowSL.coords.steps*j - sizeView.y/2, 0);
					dot2.transform.localRotation = Quaternion.identity;
					dot2.transform.localScale = new Vector3(6, 7, 1);
					UITweenContainer tweenCont2 = dot2.GetComponent<UITweenContainer>();
					tweenCont2.colorTweens[0].duration = SpeedAnim;
					// With ArrowTime 1 and steps 4, j = 1 gives 1 - 0.25*3 = 0.25 s and j = 3
					// gives 0.75 s. The end dot has delay 0, so dots appear from the end toward
					// the start.
					tweenCont2.colorTweens[0].delay = ArrowTime - (ArrowTime/steps)*(steps - j);
				}
			}
			else if (hintArrowSL.coords.vectorSteps != 0)
			{
				Vector2 pos = end;
				A.Normalize();
				int s = 0;
				float distance = Vector2.Distance(end, start);
				while (Vector2.Distance(pos, start) > hintArrowSL.coords.vectorSteps)
				{
					Vector2 newPos = pos - A*hintArrowSL.coords.vectorSteps;
					pos = newPos;
					s += 1;
					GameObject dot2 = (GameObject) Instantiate(dot);
					dot2.transform.parent = hint.transform;
					dot2.transform.localScale = new Vector3(6, 7, 1);
					dot2.transform.localPosition = new Vector3(newPos.x, newPos.y, 0);
					dot2.transform.localRotation = Quaternion.identity;

					UITweenContainer tweenCont2 = dot2.GetComponent<UITweenContainer>();
					tweenCont2.colorTweens[0].duration = SpeedAnim;
					tweenCont2.colorTweens[0].delay = ArrowTime - (Vector2.Distance(pos, start)/distance)*ArrowTime;
				}
				steps = s;
			}

			GameObject text = hint.transform.FindChild("BigText").gameObject;
			text.transform.localPosition = new Vector3(hintArrowSL.text.x,hintArrowSL.text.y,0);
			UILabel uiLabelText = text.GetComponent<UILabel>();
			if (hintArrowSL.text.aligment.Equals("Right")) { uiLabelText.pivot = UIWidget.Pivot.TopRight;}
			else if (hintArrowSL.text.aligment.Equals("Center")) { uiLabelText.pivot = UIWidget.Pivot.Top;}
			else uiLabelText.pivot = UIWidget.Pivot.TopLeft;
			uiLabelText.lineWidth = hintArrowSL.text.max;
			uiLabelText.text = hintArrowSL.text.bigText;

			GameObject text2 = hint.transform.FindChild("SmallText").gameObject;
			text2.transform.localPosition = new Vector3(hintArrowSL.text.x,hintArrowSL.text.y-30,0);
			UILabel uiLabelText2 = text2.GetComponent<UILabel>();
			if (hintArrowSL.text.aligment.Equals("Right")) { uiLabelText2.pivot = UIWidget.Pivot.TopRight;}
			else if (hintArrowSL.text.aligment.Equals("Center")) { uiLabelText2.pivot = UIWidget.Pivot.Top;}
			else uiLabelText2.pivot = UIWidget.Pivot.TopLeft;
			uiLabelText2.lineWidth = hintArrowSL.text.max;
			uiLabelText2.text = hintArrowSL.text.smallText;
		}
	}

	/// <summary>
	/// Activates every stored arrow whose name equals keyScreen, with all its children, and plays
	/// each tween container so the dots fade with the delays set in HashArrow. It does not show the
	/// tint or change _hintIsHidden.
	/// </summary>
	public void ShowHashHint(string keyScreen)
	{
		foreach (GameObject hint in _hashHints)
		{
			if (hint.name.Equals(keyScreen))
			{
				hint.SetActiveRecursively(true);
				UITweenContainer[] uiTCs = hint.GetComponentsInChildren<UITweenContainer>();
				foreach (var tc in uiTCs)
				{
					tc.Play(false);
				}
			}
		}
	}

	/// <summary>
	/// Clears Instance so it no longer refers to a destroyed object.
	/// </summary>
	void OnDestroy()
	{
		Instance = null;
	}
}
