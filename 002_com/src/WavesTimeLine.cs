/*
 * Shows waves as icons on a scrolling time axis, each placed at its spawn time times
 * timePositionCoef. Update reads the play-time function given through SetGetPlayTimeFunc and sets
 * CurrentPosition from it. That moves the shared Mover and swaps pooled icons in and out, so only
 * waves inside the view hold icons. BlinkIcon detaches a wave's icons from the Mover, plays their
 * UITweenContainer and returns them to the pool when the tweens finish. Awake must have run with
 * the component enabled before WaveStates or WavesShown are set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils.pool;

public class WavesTimeLine : MonoBehaviour {
    
    [SerializeField]
    public UILabel hintLabel;
    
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
    /// Width of the visible window, in position units. New icons are created only for waves whose
    /// position lies strictly inside it.
    /// </summary>
    public float ViewWidth;

    /// <summary>
    /// Position units per second of play time; with the default 5, a wave spawning at 20 s sits at
    /// position 100.
    /// </summary>
    [SerializeField]
    public float timePositionCoef = 5;

    [SerializeField]
    public GameObject waveIconPrefab;

    /// <summary>
    /// Applies the function at once, so the line is positioned before the first Update.
    /// </summary>
    public void SetGetPlayTimeFunc( Func<float> func ) {
        this.GetPlayTimeFunc = func;
        CurrentPosition = func() * timePositionCoef;
    }

    public bool WavesShown {
        set {
            _wavesShown = value;
            // Only icons currently taken from the pool change here; icons activated later copy the
            // flag in ActivateIcon.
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

    private float _iconWidth;
    private WaveState[] _waveStates;
    private ObjectPool<WaveIconController> _iconsPool;
    private float _currentPosition;
    private Transform _mover;
    private GameEntitiesSL _enemiesSL;
    private WaveIconPos[] _wavePositions;
    private Func<float> GetPlayTimeFunc;
    private bool _wavesShown;


    void Awake() {
        if( enabled ) {
            _enemiesSL = ResourceManager.Instance.Creeps;
            // Spacing uses the prefab's x scale as the icon width.
            _iconWidth = waveIconPrefab.transform.localScale.x;
            _iconsPool = new ObjectPool<WaveIconController>( new DefaultCreator<WaveIconController>( CreateWaveIcon ));
            _mover = new GameObject( "Mover" ).transform;
            _mover.parent = transform;
            _mover.transform.localScale = Vector3.one;
            _mover.transform.localPosition = new Vector3( ViewWidth / 2, 0, 0 );
        }
    }

    void OnDrawGizmosSelected() {
        Gizmos.color = new Color( 1, 0, 0.5f, 1 );
        var lossyScale = transform.lossyScale;
        Gizmos.DrawWireCube( transform.position,
                            new Vector3( ViewWidth * lossyScale.x, 20 * lossyScale.y, 0 ));
    }

    private WaveIconController CreateWaveIcon( object obj ) {
        GameObject go = GameObject.Instantiate( waveIconPrefab as GameObject ) as GameObject;
        WaveIconController icon = go.GetComponent<WaveIconController>();
        icon.transform.parent = _mover;
        icon.transform.localScale = icon.transform.lossyScale;
        icon.gameObject.active = false;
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
            // Positions are not packed. A wave spawning at 35 s with coefficient 5 sits at 175
            // whatever the other waves' sizes, so waves close in time can overlap.
            for( int i = 0; i < _waveStates.Length; ++i ) {
                ws = _waveStates[i];
                poss.Add( new WaveIconPos( ws.playTimeWhenSpawn * timePositionCoef, ws ));
            }

            _wavePositions = poss.ToArray();

            return;
        }
        else {
            _wavePositions = null;
        }
    }

    /// <summary>
    /// Position of one wave, plus the pooled icons it holds while active; includedIcons has one
    /// entry per included wave.
    /// </summary>
    class WaveIconPos {
        public float pos;
        public WaveState waveState;
        public WaveIconController icon;
        public WaveIconController[] includedIcons;

        public WaveIconPos( float position, WaveState ws ) {
            pos = position;
            waveState = ws;
            icon = null;
            includedIcons = new WaveIconController[ws.Wave.includedWaves != null ? ws.Wave.includedWaves.Length : 0];
            for( int i = 0; i < includedIcons.Length; ++i ) {
                includedIcons[i] = null;
            }
        }
    }

    private void OnSetCurrentPosition() {
        if( _wavePositions == null ) {
            return;
        }

        foreach( WaveIconPos wp in _wavePositions ) {
            // Icons whose tweens are playing are left alone even outside the view, so a blink runs
            // to its end; IconTweensFinished releases them afterwards.
            if( wp.icon != null && !wp.icon.tweener.Playing ) {
                if( wp.pos < _currentPosition || wp.pos > _currentPosition + ViewWidth ) {
                    DeactivateIcon( wp );
                }
            }
            // Activation bounds are strict. With CurrentPosition 100 and ViewWidth 400, a wave at
            // 100 or at 500 gets no new icon, while one already shown at exactly 100 is kept.
            if( wp.icon == null && wp.pos > _currentPosition && wp.pos < _currentPosition + ViewWidth ) {
                ActivateIcon( wp );
            }
        }

        _mover.transform.localPosition = new Vector3( ViewWidth / 2 + _currentPosition, 0, 0 );
    }

    /// <summary>
    /// Finds the slot by reference to the given WaveState and ignores unknown states. The handler
    /// is detached before a restart so it is never attached twice.
    /// </summary>
    public void BlinkIcon( WaveState waveState ) {
        if( _wavePositions == null ) {
            return;
        }
        foreach( WaveIconPos pos in _wavePositions ) {
            if( pos.waveState == waveState ) {
                ActivateIcon( pos );

                if( pos.icon.tweener.Playing ) {
                    pos.icon.tweener.AllTweensFinished -= IconTweensFinished;
                    pos.icon.tweener.StopTweens();
                }
				// Reparenting keeps the icons where they are on screen but stops them scrolling
				// with the Mover while they animate. ActivateIcon puts them back under the Mover
				// the next time they are fetched.
				pos.icon.transform.parent = transform;
                pos.icon.tweener.AllTweensFinished += IconTweensFinished;
                pos.icon.tweener.Play( false );
                pos.icon.tweener.enabled = true;
                if( pos.includedIcons.Length > 0 ) {
                    foreach( WaveIconController w in pos.includedIcons) {
						w.transform.parent = transform;
                        w.tweener.Play( false );
                        w.tweener.enabled = true; 
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Finds the slot whose main icon owns the finished tweener, switches off its tweeners and
    /// returns all its icons to the pool. OnSetCurrentPosition recreates them later if the wave is
    /// still strictly inside the view.
    /// </summary>
    void IconTweensFinished( object sender, EventArgs e ) {
        UITweenContainer c = sender as UITweenContainer;
        foreach( WaveIconPos wp in _wavePositions ) {
            if( wp.icon != null && wp.icon.tweener == c ) {
                wp.icon.tweener.enabled = false;
                wp.icon.tweener.AllTweensFinished -= IconTweensFinished;
                if( wp.includedIcons.Length > 0 ) {
                    foreach( WaveIconController w in wp.includedIcons) {
                        if( w != null ) {
                            w.tweener.enabled = false;
                        }
                    }
                }


                DeactivateIcon( wp );
                break;
            }
        }
    }


    /// <summary>
    /// Returns the slot's icons to the pool, hides them and clears the references; tweeners are
    /// left as they are.
    /// </summary>
    private void DeactivateIcon( WaveIconPos wp ) {
        if( wp.icon != null ) {
            _iconsPool.ReleaseObject( wp.icon );
            wp.icon.IsVisible = false;
			wp.icon.gameObject.active = false;
            wp.icon = null;
        }

        if( wp.includedIcons.Length > 0 ) {
            for( int i = 0; i < wp.includedIcons.Length; ++i ) {
                if( wp.includedIcons[i] != null ) {
                    _iconsPool.ReleaseObject( wp.includedIcons[i] );
                    wp.includedIcons[i].IsVisible = false;
					wp.includedIcons[i].gameObject.active = false;
                    wp.includedIcons[i] = null;
                }
            }
        }
    }

    private void ActivateIcon( WaveIconPos wp ) {
        if( wp.icon == null ) {
            wp.icon = _iconsPool.GetFreeObject();
            wp.icon.gameObject.active = true;
            if( wp.icon.transform.parent != _mover ) {
                wp.icon.transform.parent = _mover;
            }
            // The main icon's x relative to this object ends up as ViewWidth/2 + CurrentPosition -
            // pos - _iconWidth/2.
            wp.icon.transform.localPosition = new Vector3( -( wp.pos + _iconWidth / 2), 0, 0 );
            wp.icon.IsVisible = _wavesShown;
            if( wp.waveState.Wave.icon != null ) {
                wp.icon.sprite.spriteName = wp.waveState.Wave.icon;
            }
            else {
                wp.icon.sprite.spriteName = _enemiesSL.GetEntityWithName( wp.waveState.Wave.enemyType ).defaultIcon;
            }
        }

        
        if( wp.includedIcons.Length > 0 ) {
            for( int i = 0; i < wp.includedIcons.Length; ++i ) {
                if( wp.includedIcons[i] == null ) {
                    WaveIconController icon = _iconsPool.GetFreeObject();
					icon.gameObject.active = true;
                    if( icon.transform.parent != _mover ) {
                        icon.transform.parent = _mover;
                    }
                    // Included icons step left by _iconWidth - 10, so they overlap. With a width
                    // of 40 and pos 100, the first two sit at -150 and -180.
                    icon.transform.localPosition = new Vector3( -( wp.pos + _iconWidth / 2 ) - ( _iconWidth - 10 ) * ( i + 1 ), 0, 0 );
                    icon.IsVisible = _wavesShown;
                    wp.includedIcons[i] = icon;
                    Wave wave = wp.waveState.Wave.includedWaves[i];
                    if( wave.icon != null ) {
                        icon.sprite.spriteName = wave.icon;
                    }
                    else {
                        icon.sprite.spriteName = _enemiesSL.GetEntityWithName( wave.enemyType ).defaultIcon;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Once SetGetPlayTimeFunc has been called, this keeps the line in step with play time every
    /// frame.
    /// </summary>
    private void Update() {
        if( GetPlayTimeFunc != null ) {
            CurrentPosition = GetPlayTimeFunc() * timePositionCoef;

        }
    }
}
