/*
 * Drives scripted tutorial steps and a session hint panel that is shown once over the game's GUI.
 * Each TutorialAction holds one step's highlight rectangle, mask, delay and the trigger that
 * advances it, and its Prepare methods turn a named scene object or card into coordinates local to
 * the tutorial prefab. TutorialManager takes triggers through OnTrigger, then either advances the
 * active block or starts one the profile has not completed, and runs NextTutorialStep. That
 * coroutine tweens the shared x, y, sizeX and sizeY fields toward the step's values. The tween
 * callbacks and CheckAnimationComplete end the animation, raise AnimationEnd and unlock the UI
 * camera, and while it runs, further triggers are refused.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// One tutorial step, serializable, with trigger and triggerValue mapped to XML attributes for
/// XmlSerializer.
/// </summary>
[System.Serializable]
public class TutorialAction
{
  public string hint = string.Empty;
  /// <summary>
  /// Highlight position in the tutorial prefab's local space; the Prepare methods overwrite it when
  /// objectName resolves, otherwise it is used as given.
  /// </summary>
  public float  x;
  public float  y;
  public int    sizeX;
  public int    sizeY;

  public bool   hintModal;
  
  /// <summary>
  /// Added to the resolved object position, so a step can point beside its target instead of at its
  /// origin.
  /// </summary>
  public float offsetX;
  public float offsetY;

  public float targetOffsetX;
  public float targetOffsetY;

  public float arrowOffsetX;
  public float arrowOffsetY;
  public bool  arrow;

  public int maskType;

  public bool isLock;

  /// <summary>
  /// Seconds NextTutorialStep waits before showing the step, with the UI camera already locked;
  /// zero or less shows it at once.
  /// </summary>
  public int delay;

  public string dialogIcon = @"Dialog_icons_info_red";
  public string dialogImage;

  public bool hideSkip;

  [System.Xml.Serialization.XmlAttribute("trigger")]
  public TutorialTrigger trigger;
  
  [System.Xml.Serialization.XmlAttribute("triggerValue")]
  public string triggerValue = string.Empty;

  /// <summary>
  /// Scene object name, or for SelectCard steps a card key, that the highlight follows; when empty,
  /// the fixed x and y are kept and the step jumps to them without tweening.
  /// </summary>
  public string objectName = string.Empty;

  public bool isHint
  {
    get { return hint.Length > 0; }
  }
  
  /// <summary>
  /// Takes the object's world origin, converts it into the prefab's local space and adds the
  /// offsets: an object at prefab-local (120, -40) with offsetX 10 gives x = 130 and y = -40 +
  /// offsetY. A missing object only logs an error and leaves x and y as they were.
  /// </summary>
  public void PrepareCoords(GameObject prefab)
  {
    if (objectName.Length > 0)
    {
      GameObject gameObject = GameObject.Find(objectName);
      if (gameObject)
      {
        Vector3 p1 = gameObject.transform.TransformPoint(new Vector3(0, 0, 0));
      
        Vector3 p2 = prefab.transform.InverseTransformPoint(p1);

        x = p2.x + offsetX;
        y = p2.y + offsetY;
      }
      else
        com.fenbenix.td.utils.Logger.LogError("Could not find \"" + objectName + "\" for tutorial step!");
    }
  }
  
  /// <summary>
  /// Same conversion as PrepareCoords, but when no object has that name, objectName is parsed as a
  /// card key and searched for in the selected cards, the collection and the shop boosters, in that
  /// order.
  /// </summary>
  public void PrepareCardCoords(GameObject prefab)
  {
    if (objectName.Length > 0)
    {
      GameObject gameObject = GameObject.Find(objectName);
      if (null == gameObject)
      {
        //рисуем не объект а карту
        GameObject cardSelector = GameObject.Find("CardSelector");
        CardSelector selector = null;
        if (null != cardSelector)
          selector = cardSelector.GetComponent<CardSelector>();
       
        //выбранные
        if (null != selector && null != selector.listSelector && null != selector.listSelector.Items)
        {
          // Every match overwrites gameObject, so the last match wins and a later panel's match
          // replaces an earlier one.
          foreach (GameObject item in selector.listSelector.Items)
          {
            MediumCardController c = item.GetComponent<MediumCardController>();
            // Enum.Parse throws if objectName is not a Cards member; it runs only for items that
            // have a MediumCardController.
            if (null != c && c.Card.Key == (com.fenbenix.td.core.Cards)System.Enum.Parse(typeof(com.fenbenix.td.core.Cards), objectName))
              gameObject = c.gameObject;
          }
        }
        
        //библиотека
        GameObject collectionPanel = GameObject.Find("CollectionPanel");
        PanelCollectionController panel = null;
        if (null != collectionPanel)
          panel = collectionPanel.GetComponent<PanelCollectionController>();

        if (null != panel && null != panel.listTower && null != panel.listTower.Items)
        {
          foreach (GameObject item in panel.listTower.Items)
          {
            MediumCardController c = item.GetComponent<MediumCardController>();
            if (null != c && c.Card.Key == (com.fenbenix.td.core.Cards)System.Enum.Parse(typeof(com.fenbenix.td.core.Cards), objectName))
              gameObject = c.gameObject;
          }
        }
        
        //магазин
        GameObject shopPanel = GameObject.Find("ShopPanel");
        ShopPanelController shop = null;
        if (null != shopPanel)
          shop = shopPanel.GetComponent<ShopPanelController>();

        if (null != shop && null != shop.boosters && null != shop.boosters.Items)
        {
          foreach (GameObject item in shop.boosters.Items)
          {
            MediumCardController c = item.GetComponent<MediumCardController>();
            if (null != c && c.Card.Key == (com.fenbenix.td.core.Cards)System.Enum.Parse(typeof(com.fenbenix.td.core.Cards), objectName))
              gameObject = c.gameObject;
          }
        }
      }
      


      // Reached with either the named object or a card found above; a name that matched nothing
      // logs an error and leaves x and y unchanged.
      if (gameObject)
      {
        Vector3 p1 = gameObject.transform.TransformPoint(new Vector3(0, 0, 0));
      
        Vector3 p2 = prefab.transform.InverseTransformPoint(p1);

        x = p2.x + offsetX;
        y = p2.y + offsetY;
      }
      else
        com.fenbenix.td.utils.Logger.LogError("Could not find \"" + objectName + "\" for tutorial step!");
    }
  }
}

/// <summary>
/// Singleton set in Awake and cleared in OnDestroy; holds the active block and the animated
/// highlight rectangle exposed through the public fields.
/// </summary>
public class TutorialManager : Mediator
{

  public iTween.EaseType easeType = iTween.EaseType.easeOutSine;
  /// <summary>
  /// Duration in seconds of each position and size tween.
  /// </summary>
  public float time = 1.0f;

  /// <summary>
  /// Set while a step is displayed; cleared when a block runs out of actions or is skipped.
  /// </summary>
  [HideInInspector]
  public bool isShown = false;
  [HideInInspector]
  public bool isCollider = false;

  /// <summary>
  /// Current highlight rectangle, driven by tweens through ChangeX, ChangeY, ChangeSizeX and
  /// ChangeSizeY; stays at -1 until the first step sets it.
  /// </summary>
  [HideInInspector]
  public float x = -1.0f;
  [HideInInspector]
  public float y = -1.0f;
  [HideInInspector]
  public float sizeX = -1.0f;
  [HideInInspector]
  public float sizeY = -1.0f;

  /// <summary>
  /// Copied from the action only for steps without an objectName.
  /// </summary>
  [HideInInspector]
  public float targetOffsetX = 0.0f;
  [HideInInspector]
  public float targetOffsetY = 0.0f;

  [HideInInspector]
  public int maskType;
  
  /// <summary>
  /// Block being played, or null when no tutorial runs; Skip clears it, and the coroutine and tween
  /// callbacks check for null.
  /// </summary>
  private TutorialBlock    _block;
  
  private TutorialSL       _tutorial;

  /// <summary>
  /// -1 before the first step; NextTutorialStep increments it before reading an action.
  /// </summary>
  private int  curActionIndex = -1;
  /// <summary>
  /// True from the start of a step's animation until CheckAnimationComplete finishes it; OnTrigger
  /// ignores triggers in the meantime.
  /// </summary>
  private bool animationInProgress = false;

  public GameObject SessionHintsPanelPrefab;
  
  public event System.EventHandler AnimationStart;
  public event System.EventHandler AnimationEnd;

  private GameObject _prefab;
  
  /// <summary>
  /// True while the session hint panel is up; Update closes the panel on the next click or key.
  /// </summary>
  private bool isSessionHintShow = false;

  /// <summary>
  /// Replays blocks regardless of profile completion and without recording them.
  /// </summary>
  public bool isTest = false;
  /// <summary>
  /// Forces the session hints on the next Play frame; Update resets it after one use.
  /// </summary>
  public bool isSessionTest = false;

  public static TutorialManager Instance;

  /// <summary>
  /// Sets Instance before the base Awake, then caches the TutorialPrefab object that all
  /// coordinates are made local to, and the tutorial data.
  /// </summary>
  public override void Awake()
  {
    Instance = this;
    base.Awake();
    
    _prefab   = GameObject.Find("TutorialPrefab");
    
    _tutorial = ResourceManager.Instance.Tutorial;
  }
  
	private GameObject hintsGO;

  public override void Update()
  {
    if (GameManager.Exists)
    {
      if (GameManager.Instance.currentGameState == com.fenbenix.td.core.GameStates.Play)
      {
        // Pauses the game and shows the hints on the first Play frame for a profile that has not
        // seen them; recording completion stops this from repeating on later Play frames.
        if (!ProfileManager.Instance.Profile.IsComletedTutorial("IsSessionHintShowed") || isSessionTest)
        {
          GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Pause);
          ShowSessionHints();
          ProfileManager.Instance.Profile.SetComleteTutorial("IsSessionHintShowed", true);
          ProfileManager.Instance.FixTutorialStep("IsSessionHintShowed");

          isSessionHintShow = true;
          isSessionTest = false;
        }
      }

      if (isSessionHintShow)
      {
        // Any mouse button or key closes the panel; if the game is in Pause it is set to Resume,
        // otherwise to Play.
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.anyKeyDown)
        {
          isSessionHintShow = false;
          RemoveSessionHints();
          if (GameManager.Instance.currentGameState == com.fenbenix.td.core.GameStates.Pause)
            GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Resume);
          else
            GameManager.Instance.SetState(com.fenbenix.td.core.GameStates.Play);
        }
    }
  }
  }

  public void CheckSessionHint()
  {
  }

  public void PrefabColliderOn()
  {
    isCollider = true;
  }
  
  public void PrefabColliderOff()
  {
    isCollider = false;
  }

  public void PrefabShow()
  {
    _prefab.active = true;
  }

  public void PrefabHide()
  {
    _prefab.active = false;
  }

  /// <summary>
  /// Returns true when the trigger is consumed. It first tries to advance the active block, then
  /// starts the first matching block the profile has not completed; the block is recorded as
  /// completed before it plays, so it won't start again even if skipped.
  /// </summary>
  public bool OnTrigger(TutorialTrigger trigger, string triggerValue)
  {
    if (animationInProgress)
      return false;

   
    // A match on the active step takes priority over starting a new block; an empty triggerValue
    // on the action matches any value.
    if (_block != null && _block.actions[curActionIndex].trigger == trigger)
    {
      if (string.IsNullOrEmpty(_block.actions[curActionIndex].triggerValue) || _block.actions[curActionIndex].triggerValue == triggerValue)
      {
        StartCoroutine(NextTutorialStep());      
        return true;
      }
    }
    
    if (_tutorial == null || _tutorial.blocks == null)
      return false;
    
    for (int i = 0; i < _tutorial.blocks.Length; i++)
    {
      if (_tutorial.blocks[i].trigger == trigger)
      {
        if (string.IsNullOrEmpty(_tutorial.blocks[i].triggerValue) || _tutorial.blocks[i].triggerValue == triggerValue)
        {
          if (!ProfileManager.Instance.Profile.IsComletedTutorial(_tutorial.blocks[i].id) || isTest)
          {
            if (!isTest)
            {
              ProfileManager.Instance.Profile.SetComleteTutorial(_tutorial.blocks[i].id, true);
              ProfileManager.Instance.FixTutorialStep(_tutorial.blocks[i].id);
            }
            _block          = _tutorial.blocks[i];
            // Reset so the coroutine's increment lands on action 0; StartCoroutine runs it up to
            // its first yield before returning.
            curActionIndex  = -1;
            StartCoroutine(NextTutorialStep());
            
            return true;
          }
        }
      }
    }
    
    return false;
  }
  
  /// <summary>
  /// Reports whether an unfinished block would match, without starting or recording it; unlike
  /// OnTrigger, an empty block triggerValue is not a wildcard here.
  /// </summary>
  public bool checkTrigger(TutorialTrigger trigger, string triggerValue)
  {
    if (_tutorial == null || _tutorial.blocks == null)
      return false;
    
    for (int i = 0; i < _tutorial.blocks.Length; i++)
    {
      if (_tutorial.blocks[i].trigger == trigger)
      {
        if (_tutorial.blocks[i].triggerValue == triggerValue || _tutorial.blocks[i].triggerValue == triggerValue)
        {
          if (!ProfileManager.Instance.Profile.IsComletedTutorial(_tutorial.blocks[i].id))
            return true;
        }
      }
    }                                  
    
    return false;
  }
  
  /// <summary>
  /// Advances to the next action and animates the highlight toward it; past the last action it
  /// clears the block and ends.
  /// </summary>
  IEnumerator NextTutorialStep()
  {        
    curActionIndex++;             
       
    if (curActionIndex >= _block.actions.Length)
    {
      isShown = false;
      _block  = null;
      yield break;
    }
      
    AudioManager.Instance.PlayGUISound("DialogWindow");
    
    // Stays locked until CheckAnimationComplete runs, or until a skip is noticed after the delay.
    GUIUtils.LockUICamera(true);

    if (_block.actions[curActionIndex].delay > 0)
      yield return new WaitForSeconds((float)_block.actions[curActionIndex].delay);

    // Skip may have cleared the block during the delay.
    if (_block == null)
    {
      GUIUtils.LockUICamera(false);
      yield break;
    }
    
    isShown                = true;
    animationInProgress    = true;
          
    if (AnimationStart != null)
      AnimationStart(this, System.EventArgs.Empty); 
    
    // SelectCard steps may point at a card item instead of a named object.
    if (_block.actions[curActionIndex].trigger == TutorialTrigger.SelectCard)
      _block.actions[curActionIndex].PrepareCardCoords(_prefab);
    else
      _block.actions[curActionIndex].PrepareCoords(_prefab);
                      
    // Steps without a target object snap to their values; with every field already equal,
    // CheckAnimationComplete finishes at once.
    if (string.IsNullOrEmpty(_block.actions[curActionIndex].objectName))
    {
      x = _block.actions[curActionIndex].x;
      y = _block.actions[curActionIndex].y;
    
      sizeX = _block.actions[curActionIndex].sizeX;
      sizeY = _block.actions[curActionIndex].sizeY;
    
      maskType = _block.actions[curActionIndex].maskType;

      targetOffsetX = _block.actions[curActionIndex].targetOffsetX;
      targetOffsetY = _block.actions[curActionIndex].targetOffsetY;

      CheckAnimationComplete();

      yield break;
    }

    // At the block start, or after a step with no object, the position snaps and the size starts
    // at 1500, so the highlight shrinks onto the target: a sizeX of 200 tweens from 1500 to 200
    // over time seconds.
    if (curActionIndex == 0 || string.IsNullOrEmpty(_block.actions[curActionIndex - 1].objectName))
    {
      x = _block.actions[curActionIndex].x;
      y = _block.actions[curActionIndex].y;

      sizeX = 1500;
      sizeY = 1500;
    }
    else
    {
      // Otherwise the position tweens from the previous step's spot; the callbacks are named by
      // string, so ChangeX and OnCompleteChangeX must keep these names.
      if (x != _block.actions[curActionIndex].x)
        iTween.ValueTo(info.gameObject, iTween.Hash("from",     x, 
                                                     "to",      _block.actions[curActionIndex].x,
                                                     "time",    time,
                                                     "easeType", easeType,
                                                     "onupdate", "ChangeX",
                                                     "oncomplete", "OnCompleteChangeX"));
    
      if (y != _block.actions[curActionIndex].y)
        iTween.ValueTo(info.gameObject, iTween.Hash("from",     y, 
                                                     "to",      _block.actions[curActionIndex].y,
                                                     "time",    time,
                                                     "easeType", easeType,
                                                     "onupdate", "ChangeY",
                                                     "oncomplete", "OnCompleteChangeY"));
    }

    if (sizeX != _block.actions[curActionIndex].sizeX)
      iTween.ValueTo(info.gameObject, iTween.Hash("from",     sizeX, 
                                                     "to",      _block.actions[curActionIndex].sizeX,
                                                     "time",    time,
                                                     "easeType", easeType,
                                                     "onupdate", "ChangeSizeX",
                                                     "oncomplete", "OnCompleteChangeSizeX"));
    
    if (sizeY != _block.actions[curActionIndex].sizeY)
      iTween.ValueTo(info.gameObject, iTween.Hash("from",     sizeY, 
                                                     "to",      _block.actions[curActionIndex].sizeY,
                                                     "time",    time,
                                                     "easeType", easeType,
                                                     "onupdate", "ChangeSizeY",
                                                     "oncomplete", "OnCompleteChangeSizeY"));
    maskType = _block.actions[curActionIndex].maskType;

    // Returns early while any tween is still running; the last tween's oncomplete calls it again
    // and ends the animation. Example: moving only x from 100 to 300 starts one tween, and when it
    // finishes, OnCompleteChangeX sets x to exactly 300, so all four values match.
    CheckAnimationComplete();
  }

  void ChangeSizeX(float val){ sizeX = val;}
  void ChangeSizeY(float val){ sizeY = val;}
  void ChangeX(float val){ x = val;}
  void ChangeY(float val){ y = val;}
  
  /// <summary>
  /// Setting the exact target matters because CheckAnimationComplete compares floats for equality;
  /// the null check covers a skip during the tween.
  /// </summary>
  void OnCompleteChangeSizeX()
  {
    if (_block != null) 
      sizeX = _block.actions[curActionIndex].sizeX;

    CheckAnimationComplete();        
  }
  void OnCompleteChangeSizeY()
  {
    if (_block != null) 
      sizeY = _block.actions[curActionIndex].sizeY;

    CheckAnimationComplete();    
  }
  void OnCompleteChangeX()
  {
    if (_block != null)
      x = _block.actions[curActionIndex].x;
    CheckAnimationComplete();
  }
  void OnCompleteChangeY()
  {
    if (_block != null)
      y = _block.actions[curActionIndex].y;
    CheckAnimationComplete();
  }

  /// <summary>
  /// Ends the animation once x, y and both sizes equal the current action's values, or at once when
  /// no block is active, as after Skip.
  /// </summary>
  void CheckAnimationComplete()
  {
    if (_block != null)
    {
      if (x != _block.actions[curActionIndex].x || y != _block.actions[curActionIndex].y || 
          sizeX != _block.actions[curActionIndex].sizeX || sizeY != _block.actions[curActionIndex].sizeY)
          return;
    }

    if (AnimationEnd != null)
      AnimationEnd(this, System.EventArgs.Empty);
    GUIUtils.LockUICamera(false);

    animationInProgress = false;
  }
  
  /// <summary>
  /// Null when no block is active.
  /// </summary>
  public TutorialAction CurrentAction
  {
    get { return (_block != null) ? _block.actions[curActionIndex] : null; }
  }
  
  /// <summary>
  /// Needs an active block; resolves the current target again and snaps x and y to it without
  /// tweening.
  /// </summary>
  public void PrepareCurrentActionCoords(bool isPush)
  {
    if (curActionIndex < _block.actions.Length || isPush)
    {
      if (_block.actions[curActionIndex].trigger == TutorialTrigger.SelectCard)
        _block.actions[curActionIndex].PrepareCardCoords(_prefab);
      else
        _block.actions[curActionIndex].PrepareCoords(_prefab);


      x = _block.actions[curActionIndex].x;
      y = _block.actions[curActionIndex].y;
    }
  }

  /// <summary>
  /// Creates the hint panel as a child of GUICamera, lays it out for the number of cards in the
  /// profile's deck and places it at z = -150.
  /// </summary>
  public void ShowSessionHints()
  {
    GameObject root    = GameObject.Find("GUICamera");
    hintsGO = NGUITools.AddChild(root, SessionHintsPanelPrefab);

    SessionHintPanelController sc = hintsGO.GetComponent<SessionHintPanelController>();
    sc.Reposition(ProfileManager.Instance.Profile.GetCardsCountInDeck());

    hintsGO.transform.localPosition = new Vector3(0,0,-150f);
    isSessionHintShow = true;
  }

  /// <summary>
  /// Destroys the panel created by ShowSessionHints.
  /// </summary>
  public void RemoveSessionHints()
  {
    Destroy(hintsGO); 
  }
  
  /// <summary>
  /// Ends the block at once; the running coroutine and the tween callbacks see the null block, then
  /// stop or finish the animation.
  /// </summary>
  public void Skip()
  {
    _block = null;
    isShown = false;
  }

	void OnDestroy() {
		Instance = null;
	}
}
