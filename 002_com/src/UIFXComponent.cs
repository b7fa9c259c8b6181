/*
 * Spawns pooled UI effects inside an "FXContainer" child when the widget is enabled, clicked or
 * hovered, or when OnAction is called. Which effects appear for each event is set in the inspector
 * through UIFXS entries. Awake has to run first, because it creates the tracking dictionary and
 * the container. Each spawned effect is recorded under its event. Non-looping particle effects are
 * released after their duration plus start delay, and every tracked effect is released when the
 * component is disabled or destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.core;

/// <summary>
/// Describes one effect: fxPrefab takes priority over fxName, onTop moves the effect to the
/// LoadScreen layer, aboveObject sets the container's z to -5, and pivot chooses an edge offset.
/// </summary>
[System.Serializable]
public class UIFXObject
{
    public GameObject fxPrefab;
    public string fxName;
    public bool onTop = false;
    public bool aboveObject = false;
    public UIWidget.Pivot pivot = UIWidget.Pivot.Center;
}

/// <summary>
/// GetFXForEvent uses only the first entry whose trigger matches, so later entries with the same
/// trigger are ignored.
/// </summary>
[System.Serializable]
public class UIFXS
{
    public UIFXEvents fxTrigger;
    public UIFXObject[] fxArray;
}

public class UIFXComponent : Mediator
{
    #region public
    /// <summary>
    /// Must not be null, because GetFXForEvent reads its Length.
    /// </summary>
    public UIFXS[] fxs;
    [HideInInspector]
    public UIWidget parentGUI { get; protected set; }
    /// <summary>
    /// Used only as the local position of a container that Awake creates; an existing container
    /// keeps its own position.
    /// </summary>
    public Vector3 position = new Vector3(0.0f, 0.0f, 50.0f);
    #endregion public

    #region protected
    protected Transform _fxContainer;
    protected Dictionary<UIFXEvents, List<GameObjectReusable>> _fxDictionary;
    #endregion protected

    #region Life-Cycle Methods
    public override void Awake()
    {
        base.Awake();
        
        _fxDictionary = new Dictionary<UIFXEvents, List<GameObjectReusable>>();
        _fxContainer = SearchForGameObject(info.transform, "FXContainer");
        if (null == _fxContainer)
        {
            // Created when no child named "FXContainer" is found under this object.
            _fxContainer = (new GameObject("FXContainer")).transform;
            _fxContainer.parent = info.transform;
            _fxContainer.localPosition = Vector3.zero + position;
            // Vector2.one converts to a Vector3 with z set to 0.
            _fxContainer.localScale = Vector2.one;
        }

        // When null, pivotOffset returns zero, so every effect appears at the container's origin.
        parentGUI = GetComponentInChildren<UIWidget>();
    }

    private void OnEnable()
    {
        SpawnFXWithEvent(UIFXEvents.OnEnable);
    }

    private void OnDisable()
    {
        // Disabling releases and forgets all tracked effects, so a later OnDestroy finds an empty
        // dictionary and does nothing.
        OnDestroy();
    }

    private void OnDestroy()
    {
        if (null != _fxDictionary && _fxDictionary.Count > 0)
        {
            foreach (List<GameObjectReusable> fxList in _fxDictionary.Values)
            {
                for (int i = 0; i < fxList.Count; ++i)
                {
                    fxList[i].Release();
                }
            }
            _fxDictionary.Clear();
        }
    }
    #endregion

    private void OnClick()
    {
        SpawnFXWithEvent(UIFXEvents.OnClick);
    }

    private void OnHover()
    {
        SpawnFXWithEvent(UIFXEvents.OnHover);
    }

    public void OnAction()
    {
        SpawnFXWithEvent(UIFXEvents.OnAction);
    }

    public UIFXObject[] GetFXForEvent(UIFXEvents eventName)
    {
        for (int i = 0; i < fxs.Length; ++i)
        {
            if (fxs[i].fxTrigger == eventName)
            {
                return fxs[i].fxArray;
            }
        }

        return null;
    }

    protected void SpawnFXWithEvent(UIFXEvents eventName)
    {
        UIFXObject[] fxArray = GetFXForEvent(eventName);
        if (null != fxArray && fxArray.Length > 0)
        {
            for (int i = 0; i < fxArray.Length; ++i)
            {
                GameObjectReusable fxPFX = null;
                if (null != fxArray[i].fxPrefab)
                {
                    // Both lookups go through Library; a null result skips this entry without
                    // stopping the loop.
                    fxPFX = Library.instance.GetUIFXObjectByPrefab(fxArray[i].fxPrefab);
                }
                else
                {
                    fxPFX = Library.instance.GetUIFXObjectByName(fxArray[i].fxName);
                }

                if (null != fxPFX)
                {
                    fxPFX.cachedTransform.transform.parent = _fxContainer;
                    fxPFX.cachedTransform.localPosition = Vector3.zero + pivotOffset(fxArray[i]);
                    fxPFX.cachedTransform.localScale = Vector2.one;
                    if (!fxArray[i].onTop)
                        fxPFX.cachedGameObject.layer = info.gameObject.layer;
                    else
                    {
                        fxPFX.cachedGameObject.layer = LayerMask.NameToLayer(Constants.LOADSCREEN_LAYER);
                    }

                    if (fxArray[i].aboveObject)
                    {
                        // This changes the shared container, so the z of -5 stays for later
                        // effects of any event.
                        _fxContainer.localPosition = new Vector3(_fxContainer.localPosition.x, _fxContainer.localPosition.y, -5.0f);
                    }
                    // Each spawned effect is added to the list for this event, so every effect
                    // stays tracked for release on disable.
                    List<GameObjectReusable> fxPFXList = new List<GameObjectReusable>();
                    if (null != fxPFX)
                        fxPFXList.Add(fxPFX);
                    // The first effect for an event creates that event's list; later effects are
                    // added to it.
                    if (!_fxDictionary.ContainsKey(eventName))
                    {
                        _fxDictionary.Add(eventName, fxPFXList);
                    }
                    else
                    {
                        _fxDictionary[eventName].Add(fxPFX);
                    }

                    fxPFX.cachedGameObject.SetActiveRecursively(true);
                    // Looping effects are never released by a timer, only on disable or destroy.
                    if (null != fxPFX.ParticleSystem && !fxPFX.ParticleSystem.particleSystem.loop)
                    {
                        // Example: a duration of 2 and a startDelay of 0.5 release the effect
                        // after 2.5 seconds.
                        StartCoroutine(AutoDestroyFx(eventName, fxPFX, fxPFX.ParticleSystem.particleSystem.duration + fxPFX.ParticleSystem.particleSystem.startDelay));
                    }
                }
            }
        }
    }

    private IEnumerator AutoDestroyFx(UIFXEvents fxEvent, GameObjectReusable fxPrefab, float delay)
    {
        yield return new WaitForSeconds(delay);
        List<GameObjectReusable> listFxPrefab = new List<GameObjectReusable>();
        // An effect already released on disable is no longer listed and is not released again.
        if (_fxDictionary.TryGetValue(fxEvent, out listFxPrefab) && listFxPrefab.Remove(fxPrefab))
            fxPrefab.Release();
    }

    /// <summary>
    /// Moves the effect to an edge of parentGUI by half its relativeSize times its local scale.
    /// Example: a size of (200,100) at scale 1 with pivot TopRight gives (100,50). Center and any
    /// pivot not listed give zero.
    /// </summary>
    private Vector3 pivotOffset(UIFXObject uifxObj)
    {
        Vector3 offset = Vector3.zero;

        if (null != parentGUI)
        {
            if (uifxObj.pivot == UIWidget.Pivot.Top)
            {
                offset.y = parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.Bottom)
            {
                offset.y = -parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.TopRight)
            {
                offset.x = parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
                offset.y = parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.Right)
            {
                offset.x = parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.BottomRight)
            {
                offset.x = parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
                offset.y = -parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.Left)
            {
                offset.x = -parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.BottomLeft)
            {
                offset.x = -parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
                offset.y = -parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
            }
            else if (uifxObj.pivot == UIWidget.Pivot.TopLeft)
            {
                offset.x = -parentGUI.relativeSize.x * parentGUI.cachedTransform.localScale.x * 0.5f;
                offset.y = parentGUI.relativeSize.y * parentGUI.cachedTransform.localScale.y * 0.5f;
            }
        }

        return offset;
    }
}
