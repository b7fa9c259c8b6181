/*
 * Marks the tutorial step named by the action's parameter as complete and saves only the
 * TutorialSteps part. Any other action type gets an error and changes nothing, and the result
 * carries no Return value.
 */
using System;
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
    public class FixTutorialStepActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult returnActionResult = new ReturnActionResult { Type = ServerActionTypes.FixTutorialStep };

            if(paramAction != null) 
							{
								ProfileManager.Instance.Profile.SetComleteTutorial (paramAction.Param, true);
								ProfileStorage.Instance.SaveCurrentProfile (ProfileParts.TutorialSteps);
							} else {
								returnActionResult.Error = new ServerError {Id = 101, Message="Incorrect type of request"};
							}

            return returnActionResult;
        }
    }
}
