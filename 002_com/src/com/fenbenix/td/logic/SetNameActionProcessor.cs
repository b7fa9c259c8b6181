/*
 * Stores the action's parameter as the profile name and saves only the main profile part; a
 * non-ParamAction yields error 101 and changes nothing.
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
  public class SetNameActionProcessor : IActionProcessor
  {
    #region IActionProcessor Members

    public object Process( ServerAction action )
    {
      ParamAction pa = action as ParamAction;
      ReturnActionResult res = new ReturnActionResult();

      res.Type = ServerActionTypes.SetName;
      // Return stays an empty string on success too; callers only need to check Error.
      res.Return = string.Empty;

      if ( pa != null )
      {
        // The parameter is taken as given, with no length or content checks.
        ProfileManager.Instance.Profile.Name = pa.Param;
        ProfileStorage.Instance.SaveCurrentProfile( ProfileParts.Main );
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
