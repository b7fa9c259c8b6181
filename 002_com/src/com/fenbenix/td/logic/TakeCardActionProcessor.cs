/*
 * Moves a card out of the profile's buffer collection and hands it to ProfileHelper.CollectCard.
 * Every part that CollectCard marks is saved in one call, and the Id of the card it returns goes
 * back to the caller. Errors are 101 for a wrong action type, 301 for an unknown key and 666 for
 * an exception.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using UnityEngine;
using com.fenbenix.td.logic;

namespace com.fenbenix.td.logic
{
  public class TakeCardActionProcessor : IActionProcessor
  {
    #region IActionProcessor Members

    public object Process( ServerAction action )
    {
      ParamAction pa = action as ParamAction;
      ReturnActionResult res = new ReturnActionResult();

      res.Type = ServerActionTypes.TakeCard;
      res.Return = string.Empty;

      if ( pa != null )
      {
        Card card = null;

        // The parameter is the buffer key; an unknown key leaves the profile untouched.
        if ( ProfileManager.Instance.Profile.BufferCollection.TryGetValue( pa.Param, out card ) )
        {
          ProfileManager.Instance.Profile.LockNotification();

          try
          {
            // The card leaves the buffer before CollectCard runs, and CollectCard may OR further
            // flags into parts.
            ProfileManager.Instance.Profile.BufferCollection.Remove( card.Id );

            ProfileParts parts = ProfileParts.BufferCollection;

            Card ret = ProfileHelper.CollectCard( card, ProfileManager.Instance.Profile, ref parts );

            if ( ret != null )
            {
              // When CollectCard returns null, Return stays an empty string.
              res.Return = ret.Id;
            }

            ProfileStorage.Instance.SaveCurrentProfile( parts );
          }
          catch ( Exception e )
          {
            res.Error = new ServerError();
            res.Error.Id = 666;
            res.Error.Message = e.Message;
          }
          finally
          {
            ProfileManager.Instance.Profile.UnlockNotification( true );
          }
        }
        else
        {
          res.Error = new ServerError();
          res.Error.Id = 301;
          res.Error.Message = "Card not found";
        }
      }
      else
      {
        res.Error = new ServerError();
        res.Error.Id = 101;
        res.Error.Message = "Incorrect type of request";
      }

      return res;
    }

    #endregion
  }
}
