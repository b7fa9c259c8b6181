/*
 * Answers a ping with an empty result of type Ping, ignoring the incoming action's contents and
 * leaving profile state untouched.
 */
using System;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
	public class PingActionProcessor : IActionProcessor
	{
		public PingActionProcessor()
		{
		}

		#region IActionProcessor implementation

		public object Process(ServerAction action)
		{
			ReturnActionResult answer = new ReturnActionResult();

			answer.Type = ServerActionTypes.Ping;

			return answer;
		}

		#endregion
	}
}
