/*
 * Forecasts achievements for a session action without changing the profile. A new AchieveHelper
 * built over the current profile computes them, and its result becomes the Return of a
 * ForecastAchieveActionResult. Nothing is saved here, and an action that is not a SessionAction
 * gets an error instead.
 */
using System;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;

namespace com.fenbenix.td.logic
{
    public class ForecastAchieveActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            SessionAction sessionAction = action as SessionAction;
            ForecastAchieveActionResult returnActionResult = new ForecastAchieveActionResult
            {
                Type = ServerActionTypes.ForecastAchieve
            };

            if(sessionAction != null)
            {
                returnActionResult.Return = new AchieveHelper(ProfileManager.Instance.Profile).ForecastAchieves(sessionAction);
            }
            else
            {
                returnActionResult.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }
            
            return returnActionResult;
        }
    }
}
