/*
 * Static string names for global events, each equal to its field name.
 */
namespace com.fenbenix.td.core
{
    public class GlobalEvents
    {
        public static string SHAKE_CAMERA = "SHAKE_CAMERA";
        public static string GIVE_PRIME = "GIVE_PRIME";
        public static string TOGGLE_FULLSCREEN = "TOGGLE_FULLSCREEN";
    }
}
