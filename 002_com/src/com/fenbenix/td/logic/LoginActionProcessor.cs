/*
 * Handles the login request: it logs the device identifier and, for a LoginAction, initializes
 * profile storage with its SNId and returns a new random GUID string; any other action gets error
 * 101.
 */
using System;

using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.logic
{
    public class LoginActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            Logger.LogInfo("Device id = " + UnityEngine.SystemInfo.deviceUniqueIdentifier);

            LoginAction loginAction = action as LoginAction;
            ReturnActionResult result = new ReturnActionResult() { Type = ServerActionTypes.Login };
            if (loginAction != null)
            {
                ProfileStorage.Init(loginAction.SNId);
                result.Return = Guid.NewGuid().ToString();
            }
            else
            {
                result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
            }

            return result;
        }
    }
}
