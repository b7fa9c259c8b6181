/*
 * Plays every UITweener on this object and its children together, forward or backward, and reports
 * whether they are still running. Awake gathers the tweens and routes each tween's finish callback
 * here. Play resets the finished count, swaps the from and to ends of position, scale, rotation
 * and color tweens when the direction changes, and re-enables them. OnTweenerFinished counts
 * completions, and IsPlaying compares that count with the number of tweens.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class AutoTweener : MonoBehaviour
{
    public UITweener[] tweens;

    /// <summary>
    /// The count is taken once in Awake, so tweens added to the array later are not played or
    /// counted.
    /// </summary>
    private int _size;
    private int _finishedCount;
    private bool _reversed;

    /// <summary>
    /// Maps tween types to switch cases in Play; a type missing here is only re-enabled.
    /// </summary>
    public static Dictionary<Type, int> TweensTypeDict = new Dictionary<Type, int>
    {
        { typeof(TweenPosition), 0 },
        { typeof(TweenScale), 1 },
        { typeof(TweenRotation), 2 },
        { typeof(TweenColor), 3 },
        { typeof(TweenTransform), 4 }
    };


    void Awake()
    {
        tweens = GetComponentsInChildren<UITweener>();
        _size = tweens.Length;

        foreach (var t in tweens)
        {
            t.eventReceiver = this.gameObject;
            t.callWhenFinished = "OnTweenerFinished";
        }

        // Starting at the full count makes IsPlaying false until Play is first called.
        _finishedCount = _size;
    }

    public void Play(bool isForward)
    {
        _finishedCount = 0;
        // swap is true only when the direction differs from the previous call. With _reversed
        // starting false, Play(true) keeps the ends, a following Play(false) swaps them, and a
        // second Play(false) keeps them.
        bool swap = isForward == _reversed;
        _reversed = !isForward;
        for (int i = 0; i < _size; i++)
        {
            switch (TweensTypeDict.ContainsKey(tweens[i].GetType()) ? TweensTypeDict[tweens[i].GetType()] : -1)
            {
                case 0:
                    TweenPosition tp = (TweenPosition)tweens[i];
                    tp.Reset();

                    Vector3 tempVector3 = tp.from;
                    Vector3 endPosition = tp.to;
                    // Ends are swapped only when the direction changes, so from and to always hold
                    // the pair for the direction last played.
                    tp.from = !swap ? tempVector3 : endPosition;
                    tp.to = !swap ? endPosition : tempVector3;
                    break;
                case 1:
                    TweenScale ts = (TweenScale)tweens[i];
                    ts.Reset();

                    tempVector3 = ts.from;
                    endPosition = ts.to;
                    ts.from = !swap ? tempVector3 : endPosition;
                    ts.to = !swap ? endPosition : tempVector3;
                    break;
                case 2:
                    TweenRotation tr = (TweenRotation)tweens[i];
                    tr.Reset();

                    tempVector3 = tr.from;
                    endPosition = tr.to;
                    tr.from = !swap ? tempVector3 : endPosition;
                    tr.to = !swap ? endPosition : tempVector3;
                    break;
                case 3:
                    TweenColor tc = (TweenColor)tweens[i];
                    tc.Reset();
                    var _tempColor = tc.from;
                    var endColor = tc.to;
                    tc.from = !swap ? _tempColor : endColor;
                    tc.to = !swap ? endColor : _tempColor;
                    break;
            }

            tweens[i].enabled = true;
        }
    }

    /// <summary>
    /// Each tween's finish callback adds one. Once all _size tweens have reported, IsPlaying turns
    /// false.
    /// </summary>
    protected void OnTweenerFinished(UITweener sender)
    {
        _finishedCount++;
    }

    public bool IsPlaying
    {
        get { return _finishedCount < _size; }
    }
}
