/*
 * Platform codes kept as constants. currentPlatform is a mutable static that starts at the "fb"
 * code and can be reassigned at runtime.
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// PlayformTypes.
    /// </summary>
    public class PlayformTypes
    {
        public const string WEB_DEV = "dev";
        public const string FACEBOOK = "fb";
        public const string WEB = "web";
        public const string PW_STANDALONE = "pwsa";
        public static string currentPlatform = FACEBOOK;
    }
}
