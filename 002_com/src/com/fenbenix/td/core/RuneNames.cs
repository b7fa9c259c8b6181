/*
 * Static strings naming rune effects. Each rune has a base name and an upgrade name, and the
 * upgrade name is the base string followed by "_upgrade".
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// RuneNames.
    /// </summary>
    public class RuneNames
    {
        public static string Health_Rune = "fx_rune_health";
        public static string FireRange_Rune = "fx_rune_fireRange";
        public static string FireRate_Rune = "fx_rune_fireRate";
        public static string Health_Rune_Upgrade = "fx_rune_health_upgrade";
        public static string FireRate_Rune_Upgrade = "fx_rune_fireRate_upgrade";
        public static string FireRange_Rune_Upgrade = "fx_rune_fireRange_upgrade";
    }
}
