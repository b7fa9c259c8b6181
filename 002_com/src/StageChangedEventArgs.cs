/*
 * Event data for a stage change: the stage, an index and that stage's wave states, fixed at
 * construction by private setters.
 */
using UnityEngine;
using System;
using com.fenbenix.td.entities.enemies;

public class StageChangedEventArgs : EventArgs
{
  public StageChangedEventArgs(StageSL currentStage, int index, WaveState[] stageWaves)
  {
    CurrentStage = currentStage;
    _index = index;
    WaveStates =  stageWaves;
  }

  public StageSL CurrentStage { get; private set; }
  public int _index { get; private set; }
  public WaveState[] WaveStates { get; private set; }
}
