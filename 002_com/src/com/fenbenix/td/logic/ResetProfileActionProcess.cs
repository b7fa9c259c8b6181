/*
 * Handles a reset action by storing the current profile's SyncHash as the reset sync hash through
 * ProfileStorage, then returning a ResetProfile result with no error.
 */
namespace com.fenbenix.td.logic
{
    using com.fenbenix.td.core;
    using com.fenbenix.td.transaction;
    using com.fenbenix.td.utils;

    public class ResetProfileActionProcess : IActionProcessor
    {
        #region IActionProcessor Members

        public object Process( ServerAction action )
        {
            ProfileStorage.Instance.SetResetSyncHash( ProfileManager.Instance.Profile.SyncHash );

            var result = new ReturnActionResult
            {
                Type = ServerActionTypes.ResetProfile,
            };

            return result;
        }

        #endregion
    }
}
