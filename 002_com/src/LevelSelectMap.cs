/*
 * Drives a scrollable level-select map. Awake walks the child hierarchy to collect each level
 * point by key and the named slots the three random-mode markers can sit in, then hooks point
 * clicks. SetLevelStatistics shows or hides points from the profile, puts the markers beside the
 * level of the first grind entry, and queues points to reveal, which Update hands to the
 * ShowNewPoints coroutine once canShowNewPoints is set. Every pan goes through
 * StartMoveToLevelPoint, which tweens the panel and keeps its clip range in step. The animObjects
 * set tracks running animations, and FinishedTween fires when the last one is removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using UnityEngine;

public class LevelSelectMap : MonoBehaviour
{
    /// <summary>
    /// Inspector entry pairing a slot key with the Transform a random-mode marker is parented to;
    /// Awake copies these entries into _randomLevelPosDict.
    /// </summary>
    [System.Serializable]
    public class RandomLevelPos
    {
        public string key;
        public Transform transform;

        public RandomLevelPos(string key, Transform tr)
        {
            this.key = key;
            transform = tr;
        }
    }
    /// <summary>
    /// Gate checked in Update: while false, queued points wait. Awake clears it, and the panel
    /// controller clears it before SetLevelStatistics and sets it once activation completes.
    /// </summary>
    public bool canShowNewPoints;
    /// <summary>
    /// Seconds per reveal step in ShowNewPoints; point clicks and reveals pan the map in half this
    /// time.
    /// </summary>
    public float showTime = 1.0f;
    /// <summary>
    /// A set, so adding the same object twice leaves one entry; for example, a pan stopped before
    /// OnFinishTween and started again still counts once.
    /// </summary>
    private HashSet<object> animObjects = new HashSet<object>();

    public BoxCollider outlineBox;
	public event System.EventHandler<LevelSelectedEventArgs> LevelPointSelected;

    public UIDragPanelContents dragPanelContents;

    public RandomLevelController normalRandom;
    public RandomLevelController mediumRandom;
    public RandomLevelController hardRandom;

    public RandomLevelPos[] randomLevelPositions;
    /// <summary>
    /// Level key to point control, filled by FindLevelPoints in Awake; OnDestroy nulls it after
    /// unhooking clicks.
    /// </summary>
    private Dictionary<string, LevelPointControl> _levelPointsDict;
    /// <summary>
    /// Slot key to Transform; SetSatelliteLevel looks marker slots up here.
    /// </summary>
    private Dictionary<string, Transform> _randomLevelPosDict;

    private bool _isEnabled = true;
    public UIDraggablePanel draggablePanel;
    private UIPanel _panel;
    /// <summary>
    /// Points waiting for a reveal animation; created lazily by SetLevelStatistics and dropped by
    /// Update once the reveal starts.
    /// </summary>
    private List<LevelPointControl> _newPoints;

    public class LevelSelectedEventArgs : System.EventArgs
    {
        public LevelSelectedEventArgs(LevelStatistic ls)
        {
            LevelStat = ls;
        }

        public LevelStatistic LevelStat
        {
            get;
            private set;
        }
    }

    public event System.EventHandler ActionAreaPress;
    public event System.EventHandler FinishedTween;

    public void AddAnimObject(object animObject)
    {
        animObjects.Add(animObject);
    }

    public void RemoveAnimObject(object animObject)
    {
        // Raises FinishedTween only when the object was in the set and was the last one, so
        // removing an unknown object or removing twice raises nothing.
        if (animObjects.Remove(animObject) && animObjects.Count == 0)
        {
            if (FinishedTween != null)
                FinishedTween(this, System.EventArgs.Empty);
        }
    }

    public List<LevelPointControl> NewPoints
    {
        get { return _newPoints; }
    }

    public bool IsEnabled
    {
        get { return _isEnabled; }
        // Toggles dragging, every level point button and all three marker buttons together; the
        // panel controller turns it off while a secondary panel is open.
        set
        {
            _isEnabled = value;
            if (dragPanelContents != null)
                dragPanelContents.enabled = _isEnabled;
            if (_levelPointsDict != null && _levelPointsDict.Count > 0)
            {
                foreach (var p in _levelPointsDict.Values)
                {
                    p.button.isEnabled = _isEnabled;
                }
            }
            hardRandom.button.isEnabled = _isEnabled;
            normalRandom.button.isEnabled = _isEnabled;
            mediumRandom.button.isEnabled = _isEnabled;
        }
    }

    /// <summary>
    /// Rebuilds point visibility from Normal-mode statistics. A point without a statistic stays
    /// hidden. A point past New is shown, and queued for an update animation if it is Unlocked and
    /// won. A point at New stays hidden but is queued for its first reveal. Queued points also
    /// enter animObjects, so FinishedTween cannot fire until each is removed again.
    /// </summary>
    public void SetLevelStatistics()
    {
        // Level key the markers attach to; it stays null when there are no grinds, and then all
        // three markers are hidden and parked under the map root.
        string gk = null;
        if (ProfileManager.Instance.Profile.Grinds.Count == 0)
        {
            normalRandom.button.isVisible = hardRandom.button.isVisible = mediumRandom.button.isVisible = false;
            normalRandom.transform.parent = transform;
            hardRandom.transform.parent = transform;
            mediumRandom.transform.parent = transform;
        }
        else
        {
            gk = ProfileManager.Instance.Profile.Grinds.Values.First().LevelKey;
        }
        foreach (var point in _levelPointsDict.Values)
        {
            var stat = ProfileManager.Instance.Profile.GetLevelStatistic(point.levelKey, GameModes.Normal);
            if (stat == null)
            {
                point.button.isVisible = false;
                Logger.LogInfo("Not found stat for " + point.levelKey);
                continue;
            }
            else
            {
                if (gk == stat.LevelKey)
                {
                    // Each marker takes this level's statistic for its random mode; a marker
                    // without one is hidden and parked under the map root, and any other marker is
                    // moved into a slot by SetSatelliteLevel.
                    normalRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey,
                                                                                               GameModes.RandomEasy);
                    hardRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey,
                                                                                             GameModes.RandomHard);
                    mediumRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey,
                                                                                               GameModes.RandomMedium);
                    if (normalRandom.LevelStat != null)
                    {
                        SetSatelliteLevel(point, normalRandom);
                    }
                    else
                    {
                        normalRandom.button.isVisible = false;
                        normalRandom.transform.parent = transform;
                    }
                    if (hardRandom.LevelStat != null)
                    {
                        SetSatelliteLevel(point, hardRandom);
                    }
                    else
                    {
                        hardRandom.button.isVisible = false;
                        hardRandom.transform.parent = transform;
                    }
                    if (mediumRandom.LevelStat != null)
                    {
                        SetSatelliteLevel(point, mediumRandom);
                    }
                    else
                    {
                        mediumRandom.button.isVisible = false;
                        mediumRandom.transform.parent = transform;
                    }
                }
                if (stat.Status > (int)LevelState.New)
                {
                    point.LevelStat = stat;
                    point.button.isVisible = true;
                    if (stat.Status == (int)LevelState.Unlocked && stat.Wins > 0)
                    {
                        if (_newPoints == null)
                        {
                            _newPoints = new List<LevelPointControl>();
                        }
                        _newPoints.Add(point);
                        AddAnimObject(point);
                    }
                }
                else
                {
                    point.button.isVisible = false;
                    point.LevelStat = stat;
                    // Update raises this point's Status by one before the reveal, and
                    // ShowNewPoints plays StartShow for it while it has no wins.
                    if (stat.Status == (int)LevelState.New)
                    {
                        if (_newPoints == null)
                        {
                            _newPoints = new List<LevelPointControl>();
                        }
                        _newPoints.Add(point);
                        AddAnimObject(point);
                    }
                }
            }
        }
        if (_newPoints != null && _newPoints.Count > 1)
        {
            // Reveals then play in level order; for example, indices 3, 1, 2 are shown as 1, 2, 3,
            // and the panel controller records the last of them as the last level.
            _newPoints.Sort((x, y) => x.LevelStat.LevelSL.index - y.LevelStat.LevelSL.index);
        }
    }

	// Use this for initialization
	private void Awake () {
        _randomLevelPosDict = new Dictionary<string, Transform>();
        if (randomLevelPositions != null && randomLevelPositions.Length > 0)
        {
            foreach (RandomLevelPos rp in randomLevelPositions)
            {
                // Dictionary.Add throws if two entries share a key.
                _randomLevelPosDict.Add(rp.key, rp.transform);
            }
        }
	    _levelPointsDict = new Dictionary<string, LevelPointControl>();
	    // Searches the whole child tree under this map.
	    FindLevelPoints(gameObject, _levelPointsDict);
	    foreach (var p in _levelPointsDict.Values)
	    {
	        // Points start hidden until SetLevelStatistics runs.
	        p.button.isVisible = false;
	        p.button.isEnabled = _isEnabled;
	        p.button.Click += HandlePointClick;
	    }
        canShowNewPoints = false;
	    // OnUpdateTween shifts this panel's clip range as it moves.
	    _panel = draggablePanel.GetComponent<UIPanel>();
	   
	}

    private void HandlePointClick(object sender, System.EventArgs e)
    {
        // The sender must be a button whose GameObject also carries the LevelPointControl.
        LevelPointControl lp = (sender as UIButtonController).GetComponent<LevelPointControl>();
        StartMoveToLevelPoint(lp.levelKey, showTime / 2);
        if (LevelPointSelected != null)
            LevelPointSelected(this, new LevelSelectedEventArgs(lp.LevelStat));
    }

    /// <summary>
    /// Depth-first search: a GameObject with LevelPointPlace is recorded under its levelKey, and
    /// its children are not searched; otherwise each child is searched. A duplicate key makes Add
    /// throw.
    /// </summary>
    private void FindLevelPoints(GameObject go, Dictionary<string, LevelPointControl> dict)
    {
        LevelPointPlace lpp = go.GetComponent<LevelPointPlace>();
        if (lpp == null)
        {
            foreach(Transform tr in go.transform)
            {
                FindLevelPoints(tr.gameObject, dict);
            }
        }
        else
        {
            dict.Add(lpp.levelKey, lpp.GetLevelPoint());
        }
    }

    public void MoveToToLevelPoint(string levelKey)
    {
        // Time 0 makes the move an immediate jump.
        StartMoveToLevelPoint(levelKey, 0);
    }

    public void StartMoveToLevelPoint(string levelKey, float time)
    {
        // Any running tween is stopped first, even when the key is unknown and nothing else
        // happens.
        iTween.Stop(draggablePanel.gameObject);
        LevelPointControl lp;
        if (_levelPointsDict.TryGetValue(levelKey, out lp))
        {
            Transform tr = draggablePanel.transform;
            Vector3 scale = tr.lossyScale;
            // The target is the panel's world offset from the point, divided by the panel's lossy
            // scale, with the panel's own local z. For example, panel at x 0, point at x 2 and
            // scale 0.01 give local x -200.
            Vector3 pos = tr.position - lp.transform.position;
            pos.z = tr.localPosition.z;
            pos.x /= scale.x;
            pos.y /= scale.y;
            AddAnimObject(this);
            if (time > 0)
            {
                // iTween calls OnUpdateTween each frame and OnFinishTween at the end, by name, on
                // this map's GameObject.
                iTween.MoveTo(draggablePanel.gameObject, iTween.Hash(
                                "position", pos,
                                "time", time,
                                "islocal", true,
                                "onupdate", "OnUpdateTween",
                                "onupdatetarget", gameObject,
                                "oncomplete", "OnFinishTween",
                                "oncompletetarget", gameObject
                          ));
            }
            else
            {
                // Removal comes before the jump, so FinishedTween fires here, ahead of the move,
                // if nothing else is animating.
                RemoveAnimObject(this);
                draggablePanel.transform.localPosition = pos;
                OnUpdateTween();
            }
        }
    }

    /// <summary>
    /// Moves the clip centre opposite to the panel's local position so the visible window follows
    /// the move, then clamps the panel to its bounds. For example, a panel at (200, -50) gets clip
    /// centre (-200, 50).
    /// </summary>
    private void OnUpdateTween()
    {
        Vector4 cr = _panel.clipRange;
        Vector3 pos = _panel.transform.localPosition;
        cr.x = -pos.x;
        cr.y = -pos.y;
        _panel.clipRange = cr;
        draggablePanel.RestrictWithinBounds(true);
    }

    private void OnFinishTween()
    {
        // Syncs the clip range one last time before the pan leaves animObjects, which may raise
        // FinishedTween.
        OnUpdateTween();
        RemoveAnimObject(this);
    }

    // Update is called once per frame
    private void Update()
    {
        // Runs once per queued batch: statuses go up by one, the coroutine starts, and the list is
        // dropped so the next frame does not repeat it.
        if (canShowNewPoints && _newPoints != null && _newPoints.Count > 0)
        {
            foreach (var p in _newPoints )
            {
                p.LevelStat.Status++;
            }
            StartCoroutine(ShowNewPoints(_newPoints));
            _newPoints = null;
        }
        // Dragging is off while a tutorial is shown.
        draggablePanel.enabled = !TutorialManager.Instance.isShown;
    }

    /// <summary>
    /// Reveals points one at a time, one showTime per point, with UI camera input locked until the
    /// loop ends.
    /// </summary>
    private IEnumerator ShowNewPoints(IList<LevelPointControl> newPoints)
    {
        GUIUtils.LockUICamera(true);
        try
        {
            foreach (var point in newPoints)
            {
                // A point without wins gets StartShow; a won point gets ShowUpdateLevel as its own
                // coroutine. In both cases the map pans to it.
                if (point.LevelStat.Wins == 0)
                {
                    point.StartShow(showTime);
                    StartMoveToLevelPoint(point.levelKey, showTime / 2);
                    yield return new WaitForSeconds(showTime);
                }
                else
                {
                    StartMoveToLevelPoint(point.levelKey, showTime / 2);
                    StartCoroutine(point.ShowUpdateLevel(showTime));
                    yield return new WaitForSeconds(showTime);
                }
            }
        }
        finally
        {
            GUIUtils.LockUICamera(false);
        }

    }

    private void OutlinePress()
    {
        // The panel controller answers this by closing an open secondary panel.
        if (ActionAreaPress != null)
            ActionAreaPress(this, System.EventArgs.Empty);
    }

    private void OnDestroy()
    {
        // Unhooks every point's click and nulls the dictionary, so a second call does nothing.
        if (_levelPointsDict != null)
        {
            foreach(var p in _levelPointsDict.Values)
            {
                p.button.Click -= HandlePointClick;
            }
            _levelPointsDict = null;
        }
    }

    public void SetSatelliteLevel(LevelPointControl point, RandomLevelController satellite)
    {
        // The slot key is the level key, an underscore and a two-digit index; for example, key k
        // with index 4 looks up k_04.
        string tpKey = satellite.LevelStat.LevelSL.key + "_" + satellite.LevelStat.LevelSL.index.ToString("00");
        Transform sattr = null;
        if (_randomLevelPosDict.TryGetValue(tpKey, out sattr))
        {
            satellite.transform.parent = sattr;
            satellite.transform.localPosition = Vector3.zero;
            return;
        }
        else
        {
            // If that slot is missing, this takes the first slot whose key contains the level key
            // and which has no child. The index is then rewritten from the slot suffix, so slot
            // k_07 sets index 7.
            var p = _randomLevelPosDict.First(kv => kv.Key.Contains(satellite.LevelStat.LevelSL.key) && kv.Value.childCount == 0);
            satellite.LevelStat.LevelSL.index = int.Parse(p.Key.Replace(satellite.LevelStat.LevelSL.key + "_", string.Empty));
            satellite.transform.parent = p.Value;
            satellite.transform.localPosition = Vector3.zero;
            return;
        }
    }
}
