/*
 * Returns a bare AutoBan result without reading the action or touching the profile.
 */
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
	public class AutoBanActionProcessor : IActionProcessor
	{
        public object Process(ServerAction action)
        {   
			return new ReturnActionResult
			{
				Type = ServerActionTypes.AutoBan
			};
      	}
	}
}
