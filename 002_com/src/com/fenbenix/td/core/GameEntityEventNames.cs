/*
 * Static string names for entity lifecycle and combat events; each value equals its field name.
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// GameEntityEventNames.
    /// </summary>
    public class GameEntityEventNames
    {
        public static string OnActivated = "OnActivated";
        public static string OnDeactivated = "OnDeactivated";
        public static string OnShoot = "OnShoot";
        public static string OnDamage = "OnDamage";
        public static string OnDie = "OnDie";
    }
}
