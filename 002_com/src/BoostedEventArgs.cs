/*
 * Event arguments carrying whether a boost is on and which game entity owns the booster.
 */
using System;
using com.fenbenix.td.entities;

public class BoostedEventArgs : EventArgs
{
  public IGameEntity boosterOwner;
  public bool boosted;

  public BoostedEventArgs( bool boost, IGameEntity newBoosterOwner )
  {
    this.boosterOwner = newBoosterOwner;
    this.boosted = boost;
  }
}
