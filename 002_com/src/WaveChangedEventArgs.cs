/*
 * Carries wave-change data to event handlers: the current wave plus either all wave states or the
 * enemy involved. Whichever constructor is not used leaves that other property null.
 */
using UnityEngine;
using System;
using com.fenbenix.td.entities.enemies;

public class WaveChangedEventArgs : EventArgs
{
  public WaveChangedEventArgs(WaveState currentWave, WaveState[] waveStates)
  {
    CurrentWave = currentWave;
    WaveStates  = waveStates;
  }

  public WaveChangedEventArgs(WaveState currentWave, BaseEnemyEntity enemy)
  {
    CurrentWave = currentWave;
    Creep = enemy;
  }

  public WaveState CurrentWave { get; private set; }
  public WaveState[] WaveStates { get; private set; }
  public BaseEnemyEntity Creep { get; private set; }
}
