/*
 * Drives a WavesTimeLine with 25 generated wave states and a play clock held in the public
 * playTime field. Start assigns the states and hands over GetPlayTime, so the timeline reads this
 * clock itself. While isPlay is set, Update advances the clock and blinks each wave once its spawn
 * time has passed.
 */
using UnityEngine;

using com.fenbenix.td.entities.enemies;

public class TestWavesTimeLine : MonoBehaviour 
{

    public WavesTimeLine waveTimeLine;
    public UIButtonController nextWaveButton;

	void Start () 
    {
        _waveStates = new WaveState[25];
        for(int i = 0; i < _waveStates.Length; ++i) {
            _waveStates[i] = new WaveState( new Wave(), new WaySL() );
            _waveStates[i].key = "Way_" + i;
            // Spawn times run 5, 20, 35 and so on up to 365 seconds for i from 0 to 24.
            _waveStates[i].playTimeWhenSpawn = 15*i + 5;
            _waveStates[i].Wave.icon = "Medium";
        }
        waveTimeLine.WaveStates = _waveStates;
        waveTimeLine.SetGetPlayTimeFunc( GetPlayTime );
	}
    public float playTime;
    public bool? _prevIsPlay;
    public bool isPlay;

    float GetPlayTime() {
        return playTime;
    }

    private WaveState[] _waveStates;
    void Update () 
    {
        // Pushes WavesShown on the first frame and again whenever isPlay changes.
        if( _prevIsPlay != isPlay || _prevIsPlay == null) {
            _prevIsPlay = isPlay;
            waveTimeLine.WavesShown = isPlay;
        }

        if( isPlay ) {
            playTime += Time.deltaTime;
            foreach( WaveState ws in _waveStates) {
                if( !ws.isRunning && ws.playTimeWhenSpawn <= playTime ) {
                    waveTimeLine.BlinkIcon( ws );
                    // Marking the wave as running keeps it from being blinked again on later
                    // frames.
                    ws.isRunning = true;
                }
            }
        }
	}
}
