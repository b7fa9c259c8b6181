/*
 * Shows waves as a horizontal queue of icons that slides past a spawn line, with one icon slot per
 * wave plus one per included wave. Setting WaveStates lays the slots end to end. Setting
 * CurrentPosition moves the shared Mover transform and takes pooled icons for slots overlapping
 * the view, returning them for slots that leave it. BlinkIcon marks a wave as spawning and
 * animates its icons, then scrolls forward through iTween callbacks that reach MoverUpdate,
 * StartMove and StopBlink by name. Awake must run before WaveStates is set, because the layout
 * uses the width, pool and offset it fills.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils.pool;

public class WavesQueueLine : MonoBehaviour {
    [SerializeField]
    public UILabel hintLabel;
    [SerializeField]
    public UISprite spawnLine;
    [SerializeField]
    public float viewWidth;

    /// <summary>
    /// Each mode picks a branch. JinnMode blinks through iTween, scrolls over the wave's spawn time
    /// and shows the spawn line. EldetraMode only scrolls, taking 0.5 s per wave. SamMode blinks
    /// through the icon's UITweenContainer and scrolls once that finishes.
    /// </summary>
    [Serializable]
    public enum Modes {
        JinnMode,
        EldetraMode,
        SamMode
    }

    [SerializeField]
    public Modes mode;
    [SerializeField]
    public GameObject waveIconPrefab;

    /// <summary>
    /// Positions are rebuilt before the reset to 0, so OnSetCurrentPosition culls against the new
    /// layout and activates the icons that fall in view. Assigning null or an empty array releases
    /// every icon and leaves the line empty.
    /// </summary>
    public WaveState[] WaveStates {
        get {
            return _waveStates;
        }
        set {
            _waveStates = value;
            OnSetWaveStates();
            _currentPosition = 0;
            OnSetCurrentPosition();
        }
    }

    /// <summary>
    /// Scroll offset, in the same units as slot positions. Every assignment re-culls icons and
    /// moves the Mover, which is why tweens write it through MoverUpdate rather than the field.
    /// </summary>
    public float CurrentPosition {
        set {
            _currentPosition = value;
            OnSetCurrentPosition();
        }
        get {
            return _currentPosition;
        }
    }

    /// <summary>
    /// Only icons currently taken from the pool change here; icons activated later copy _wavesShown
    /// in ActivateIcon. The spawn line follows the flag in JinnMode only and is hidden in the other
    /// modes.
    /// </summary>
    public bool WavesShown {
        set {
            _wavesShown = value;

            if( mode == Modes.JinnMode ) {
                if( spawnLine != null ) {
                    spawnLine.enabled = _wavesShown;
                }
            }
            else {
                if( spawnLine != null ) {
                    spawnLine.enabled = false;
                }
            }

            if( _iconsPool.BusyCount > 0 ) {
                foreach( WaveIconController it in _iconsPool.BusyObjects ) {
                    it.IsVisible = _wavesShown;
                }
            }
        }
        get {
            return _wavesShown;
        }
    }

    /// <summary>
    /// Width of one icon slot, read once from the prefab's WaveIconController; every slot width is
    /// a whole multiple of it.
    /// </summary>
    private float _iconWidth;
    private WaveState[] _waveStates;
    private ObjectPool<WaveIconController> _iconsPool;
    private float _currentPosition;
    private Transform _mover;
    private GameEntitiesSL _enemiesSL;
    /// <summary>
    /// One entry per WaveState in the same order, or null when there are no states.
    /// </summary>
    private WaveIconPos[] _wavePositions;
    private bool _wavesShown;
    /// <summary>
    /// Layout position of the first slot. Scroll targets subtract it so that a CurrentPosition of 0
    /// means the start of the queue.
    /// </summary>
    private float _startPosition;
		
    void Awake() {
        // _enemiesSL is loaded only when the global event manager exists. ActivateIcon reads it
        // only for waves that have no icon name of their own.
        if( GlobalEventManager.Instance != null ) {
            _enemiesSL = ResourceManager.Instance.Creeps;
        }

        _iconWidth = waveIconPrefab.GetComponent<WaveIconController>().width;
        // The pool builds new icons through CreateWaveIcon.
        _iconsPool = new ObjectPool<WaveIconController>( new DefaultCreator<WaveIconController>( CreateWaveIcon ));
        _mover = new GameObject( "Mover" ).transform;
        _mover.parent = transform;
        _mover.transform.localScale = Vector3.one;

        if( spawnLine != null ) {
            // In JinnMode and EldetraMode the layout is offset so position zero sits under the
            // spawn line, e.g. viewWidth 400 with the line at local x 50 gives a start of 150.
            // With no spawn line the start stays 0.
            if( mode == Modes.JinnMode || mode == Modes.EldetraMode ) {
                _startPosition = viewWidth / 2 - spawnLine.transform.localPosition.x;
            }
            else {
                _startPosition = 0;
            }
        }

        // The Mover starts at the centre of the view. Icons hang under it at negative x, so
        // shifting it right by CurrentPosition slides the whole queue right.
        _mover.transform.localPosition = new Vector3( viewWidth / 2, 0, 0 );

        if(  spawnLine != null ) {
            spawnLine.enabled = _wavesShown;
        }
    }

    /// <summary>
    /// In the editor, draws the view rectangle when the object is selected: viewWidth wide and 20
    /// high, scaled to world size.
    /// </summary>
    void OnDrawGizmosSelected() {
        Gizmos.color = new Color( 1, 0, 0.5f, 1 );
        var lossyScale = transform.lossyScale;

        Gizmos.DrawWireCube( transform.position,
                            new Vector3( viewWidth * lossyScale.x, 20 * lossyScale.y, 0 ));
    }

    /// <summary>
    /// Pool factory. The new icon is parented under the Mover, left inactive until ActivateIcon,
    /// and has any Collider removed.
    /// </summary>
    private WaveIconController CreateWaveIcon( object obj ) {
        GameObject go = GameObject.Instantiate( waveIconPrefab as GameObject ) as GameObject;
        WaveIconController icon = go.GetComponent<WaveIconController>();
        icon.transform.parent = _mover;
        icon.transform.localScale = icon.transform.lossyScale;
        icon.gameObject.active = false;

        Collider col = icon.GetComponent<Collider>();
        if( col != null ) {
            GameObject.Destroy( col );
        }
				
        return icon;
    }

    private void OnSetWaveStates() {
        if( _wavePositions != null ) {
            foreach( WaveIconPos wp in _wavePositions ) {
                DeactivateIcon( wp );
            }
        }

        if( _waveStates != null && _waveStates.Length > 0 ) {
            WaveState ws;
            List<WaveIconPos> poss = new List<WaveIconPos>();
            float pos = _startPosition;
            // Slots are packed end to end from _startPosition. With an icon width of 40 and a
            // _startPosition of 150, a plain wave takes 150 to 190, and a following wave with two
            // included waves takes 190 to 310.
            for( int i = 0; i < _waveStates.Length; ++i ) {
                ws = _waveStates[i];
                WaveIconPos iconPos = new WaveIconPos( pos, ws, _iconWidth );
                poss.Add( iconPos );
                pos += iconPos.width;
            }

            _wavePositions = poss.ToArray();

            return;
        }
        else {
            _wavePositions = null;
        }
    }

    /// <summary>
    /// Layout slot for one wave. pos is where it starts and width covers the main icon plus one
    /// icon per included wave. icon and includedIcons hold pooled icons only while the slot is
    /// active.
    /// </summary>
    class WaveIconPos {
        public float pos;
        public WaveState waveState;
        public WaveIconController icon;
        public WaveIconController[] includedIcons;
        public float width;
        private float _iconWidth;

        public WaveIconPos( float position, WaveState ws, float iconWidth ) {
            pos = position;
            waveState = ws;
            icon = null;
            width = iconWidth;
            _iconWidth = iconWidth;
            includedIcons = new WaveIconController[ws.Wave.includedWaves != null ? ws.Wave.includedWaves.Length : 0];
            for( int i = 0; i < includedIcons.Length; ++i ) {
                width += iconWidth;
                includedIcons[i] = null;
            }
        }

        /// <summary>
        /// Index 0 is the main icon and index n is the n-th included wave, each one icon width
        /// further left under the Mover. With pos 150 and width 40, index 0 sits at x -170 and
        /// index 1 at -210. The Mover's offset then puts index 0 at viewWidth/2 + CurrentPosition -
        /// 170 relative to this object.
        /// </summary>
        public Vector3 GetIconLocalPosition( int index ) {
            return new Vector3( -( pos + _iconWidth / 2 ) - ( _iconWidth ) * index, 0, 0 );
        }
    }

    /// <summary>
    /// Culls every slot against the view. Icons that leave it go back to the pool and slots that
    /// enter it get icons, then the Mover is placed so the new offset shows.
    /// </summary>
    private void OnSetCurrentPosition() {
        if( _wavePositions == null ) {
            return;
        }

        foreach( WaveIconPos wp in _wavePositions ) {
            if( wp.icon != null ) {
                if( !InViewArea( wp ) ) {
                    DeactivateIcon( wp );
                }
            }
            else {
                if( InViewArea( wp )) {
                    ActivateIcon( wp );
                }
            }
        }

        _mover.transform.localPosition = new Vector3( viewWidth / 2 + _currentPosition, 0, 0 );
    }

    private bool InViewArea( WaveIconPos wavePos ) {
        // A slot counts as visible while any part of pos to pos+width overlaps CurrentPosition to
        // CurrentPosition+viewWidth. Both ends are inclusive, so a slot ending exactly at
        // CurrentPosition is still kept.
        return wavePos.pos + wavePos.width >= _currentPosition && wavePos.pos <= _currentPosition + viewWidth;
    }

    /// <summary>
    /// Finds the slot by reference to the given WaveState, so the state must be an element of the
    /// array last assigned to WaveStates; unknown states are ignored. The blink lasts count ×
    /// spawnTimer seconds, so 10 enemies at 0.5 s give 5 s.
    /// </summary>
    public void BlinkIcon( WaveState waveState ) {
        if( _wavePositions == null ) {
            return;
        }

        foreach( WaveIconPos pos in _wavePositions ) {
            if( pos.waveState == waveState ) {
                float timeSec = pos.waveState.Wave.count * pos.waveState.Wave.spawnTimer;
                // Creates the icons even when the slot is outside the view, because the code below
                // uses them directly.
                ActivateIcon( pos );
                pos.icon.Spawn = true;
                if( pos.includedIcons.Length > 0 ) {
                    foreach( WaveIconController w in pos.includedIcons) {
                        w.Spawn = true;
                    }
                }

                if( mode == Modes.JinnMode ) {
                    iTween.Stop( pos.icon.gameObject );
                    // The MoveTo targets the icon's current position, so the icon does not move.
                    // The tween acts as a timer that calls StopBlink with this slot after timeSec.
                    iTween.MoveTo( pos.icon.gameObject, iTween.Hash( 
                                                                    "time", timeSec,
                                                                    "position", pos.icon.transform.localPosition,
                                                                    "islocal", true,
                                                                    "oncomplete", "StopBlink",
                                                                    "oncompletetarget", this.gameObject,
                                                                    "oncompleteparams", pos
                                                                    ));
                    pos.icon.tween.enabled = true;
                    if( pos.includedIcons.Length > 0 ) {
                        foreach( WaveIconController w in pos.includedIcons) {
                            w.tween.enabled = true;
                        }
                    }
                }
                else if( mode == Modes.SamMode ) {
                    // Detaching the handler before a restart keeps it from being subscribed twice
                    // when a wave blinks again while its tweens are still running.
                    if( pos.icon.tweener.Playing ) {
                        pos.icon.tweener.AllTweensFinished -= HandleWavePosicontweenerAllTweensFinished;
                        pos.icon.tweener.StopTweens();
                    }

                    pos.icon.tweener.AllTweensFinished += HandleWavePosicontweenerAllTweensFinished;
                    pos.icon.tweener.Play( false );
                    pos.icon.tweener.enabled = true;
                    if( pos.includedIcons.Length > 0 ) {
                        foreach( WaveIconController w in pos.includedIcons ) {
                            w.tweener.Play( false );
                            w.tweener.enabled = true;
                        }
                    }
                }

                if( mode == Modes.JinnMode ) {
                    // When a scroll tween is still running, it is cut short. The queue is first
                    // brought to this wave's start over 0.2 s, and only then does StartMove scroll
                    // through the wave.
                    if( iTween.Count( this.gameObject ) > 0 ) {
                        iTween.Stop( this.gameObject );
                        iTween.ValueTo( this.gameObject, iTween.Hash( 
                                                                    "time", .2f,
                                                                    "from", CurrentPosition,
                                                                    "to", pos.pos - _startPosition,
                                                                    "onupdate", "MoverUpdate",
                                                                    "onupdatetarget", this.gameObject,
                                                                    "oncomplete", "StartMove",
                                                                    "oncompletetarget", this.gameObject,
                                                                    "oncompleteparams", pos
                                                                    ));
                    }
                    else {
                        StartMove( pos );
                    }
                }
                else if( mode == Modes.EldetraMode ) {
                    StartMove( pos );
                }
                break;
            }
        }
    }

    /// <summary>
    /// Acts in JinnMode only; in the other modes the scroll and blink animations keep running.
    /// </summary>
    public void Pause() {
        if( mode == Modes.JinnMode ) {
            if( gameObject.active ) {
                iTween.Pause( gameObject );
                if( _wavePositions != null ) {
                    foreach( WaveIconPos wp in _wavePositions ) {
                        if( wp.icon != null && wp.icon.tween.enabled ) {
                            iTween.Pause( wp.icon.gameObject );
                        }
                    }
                }
            }
        }
    }

    public void Resume() {
        if( mode == Modes.JinnMode ) {
            if( gameObject.active ) {
                iTween.Resume( gameObject );
                if( _wavePositions != null ) {
                    foreach( WaveIconPos wp in _wavePositions ) {
                        if( wp.icon != null && wp.icon.tween.enabled ) {
                            iTween.Resume( wp.icon.gameObject );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unlike Pause, this runs in every mode. It ends the scroll tween, and for each icon whose
    /// blink tween is on it ends the timer tween and resets the icon with StopBlink.
    /// </summary>
    public void Stop() {
        if( gameObject.active ) {
            iTween.Stop( gameObject );
            if( _wavePositions != null ) {
                foreach( WaveIconPos wp in _wavePositions ) {
                    if( wp.icon != null && wp.icon.tween.enabled ) {
                        iTween.Stop( wp.icon.gameObject );
                        StopBlink( wp );
                    }
                }
            }
        }
    }

    /// <summary>
    /// SamMode scroll step. Once a slot's tweens finish, this scrolls over 0.2 s to the end of that
    /// slot, then unsubscribes so it runs once per blink.
    /// </summary>
    void HandleWavePosicontweenerAllTweensFinished( object sender, EventArgs e ) {
        if( mode == Modes.SamMode ) {
            UITweenContainer c = sender as UITweenContainer;
            foreach( WaveIconPos wp in _wavePositions ) {
                if( wp.icon != null && wp.icon.tweener == c ) {
                    iTween.Stop( this.gameObject );
                    iTween.ValueTo( this.gameObject, iTween.Hash(
                                                                "time", .2f,
                                                                "from", CurrentPosition,
                                                                "to", wp.pos + wp.width - _startPosition,
                                                                "onupdate", "MoverUpdate",
                                                                "onupdatetarget", this.gameObject
                                                                ));
                    wp.icon.tweener.AllTweensFinished -= HandleWavePosicontweenerAllTweensFinished;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Target of the iTween onupdate messages. It writes through the property so every tween step
    /// also re-culls icons.
    /// </summary>
    void MoverUpdate( float f ) {
        CurrentPosition = f;
    }

    /// <summary>
    /// Scrolls to pos + width - _startPosition, which for the first slot is simply its width.
    /// JinnMode takes the wave's count × spawnTimer seconds, so the scroll matches the spawn;
    /// EldetraMode takes 0.5 s.
    /// </summary>
    void StartMove( WaveIconPos wavePos ) {
        if( mode == Modes.JinnMode ) {
            float timeSec = wavePos.waveState.Wave.count * wavePos.waveState.Wave.spawnTimer;
            iTween.ValueTo( this.gameObject, iTween.Hash( 
                                                        "time", timeSec,
                                                        "from", CurrentPosition,
                                                        "to", wavePos.pos + wavePos.width - _startPosition, 
                                                        "onupdate", "MoverUpdate",
                                                        "onupdatetarget", this.gameObject
                                                        ));
        }
        else if( mode == Modes.EldetraMode ) {
            iTween.ValueTo( this.gameObject, iTween.Hash(
                                                        "time", .5f,
                                                        "from", CurrentPosition,
                                                        "to", wavePos.pos + wavePos.width - _startPosition, 
                                                        "onupdate", "MoverUpdate",
                                                        "onupdatetarget", this.gameObject
                                                        ));
        }
    }
		
    /// <summary>
    /// Called by the timer tween's oncomplete and by Stop. It turns off the blink tween and
    /// restores full opacity on the main icon and on the included icons.
    /// </summary>
    void StopBlink( WaveIconPos wavePos ) {
        if( wavePos.icon != null ) {
            wavePos.icon.tween.enabled = false;
            wavePos.icon.sprite.alpha = 1.0f;

            foreach (WaveIconController icon in wavePos.includedIcons) {
                if (icon != null) {
                    icon.tween.enabled = false;
                    icon.SetAlpha(1.0f);
                }
            }
        }
    }

    /// <summary>
    /// Stops whatever animation the mode uses, then hides the icons, returns them to the pool and
    /// clears the slot's references so ActivateIcon fetches fresh ones. A slot with no icons is
    /// left unchanged.
    /// </summary>
    private void DeactivateIcon( WaveIconPos wp ) {
        if( wp.icon != null ) {
            if( mode == Modes.JinnMode || mode == Modes.EldetraMode ) {
                iTween.Stop( wp.icon.gameObject );
                wp.icon.tween.enabled = false;
            }
            else {
                if( wp.icon.tweener.Playing ) {
                    // Detaching here keeps the finish handler from staying attached to an icon
                    // that is going back to the pool.
                    wp.icon.tweener.AllTweensFinished -= HandleWavePosicontweenerAllTweensFinished;
                    wp.icon.tweener.StopTweens();
                }
            }
            _iconsPool.ReleaseObject( wp.icon );

            wp.icon.IsVisible = false;
            wp.icon.Spawn = false;
            wp.icon.gameObject.active = false;
            wp.icon = null;
        }

        if( wp.includedIcons.Length > 0 ) {
            for( int i = 0; i < wp.includedIcons.Length; ++i ) {
                if( wp.includedIcons[i] != null ) {
                    if( mode == Modes.SamMode ) {
                        if( wp.includedIcons[i].tweener.Playing ) {
                            wp.includedIcons[i].tweener.StopTweens();
                        }
                    }
                    else {
                        wp.includedIcons[i].tween.enabled = false;
                    }
                    _iconsPool.ReleaseObject( wp.includedIcons[i] );
                    wp.includedIcons[i].IsVisible = false;
                    wp.includedIcons[i].Spawn = false;
                    wp.includedIcons[i].gameObject.active = false;
                    wp.includedIcons[i] = null;
                }
            }
        }
    }

    /// <summary>
    /// Fills only the missing icons, so icons a slot already holds stay as they are. Each new icon
    /// is reparented to the Mover in case it was moved, placed by GetIconLocalPosition and given
    /// the current visibility. Its sprite is the wave's icon name when one is set, otherwise the
    /// enemy type's defaultIcon.
    /// </summary>
    private void ActivateIcon( WaveIconPos wp ) {
        if( wp.icon == null ) {
            wp.icon = _iconsPool.GetFreeObject();
            wp.icon.tween.enabled = false;
            wp.icon.gameObject.active = true;
            if( wp.icon.transform.parent != _mover ) {
                wp.icon.transform.parent = _mover;
            }
            wp.icon.transform.localPosition = wp.GetIconLocalPosition( 0 );
            wp.icon.IsVisible = _wavesShown;
            if( wp.waveState.Wave.icon != null ) {
                wp.icon.sprite.spriteName = wp.waveState.Wave.icon;
            }
            else {
                wp.icon.sprite.spriteName = _enemiesSL.GetEntityWithName( wp.waveState.Wave.enemyType ).defaultIcon;
            }

            wp.icon.SetAlpha(1.0f);
        }

        if( wp.includedIcons.Length > 0 ) {
            for( int i = 0; i < wp.includedIcons.Length; ++i ) {
                if( wp.includedIcons[i] == null ) {
                    WaveIconController icon = _iconsPool.GetFreeObject();
                    icon.tween.enabled = false;
                    icon.gameObject.active = true;
                    if( icon.transform.parent != _mover ) {
                        icon.transform.parent = _mover;
                    }
                    icon.transform.localPosition = wp.GetIconLocalPosition( i + 1 );
                    icon.IsVisible = _wavesShown;
                    wp.includedIcons[i] = icon;
                    Wave wave = wp.waveState.Wave.includedWaves[i];
                    if( wave.icon != null ) {
                        icon.sprite.spriteName = wave.icon;
                    }
                    else {
                        icon.sprite.spriteName = _enemiesSL.GetEntityWithName( wave.enemyType ).defaultIcon;
                    }

                    icon.SetAlpha(1.0f);
                }
            }
        }
    }
}
