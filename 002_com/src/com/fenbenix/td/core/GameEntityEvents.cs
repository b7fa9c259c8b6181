/*
 * Static string identifiers for demon totem events; each value equals its field name.
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// GameEntityEvents.
    /// </summary>
    public class GameEntityEvents
    {
        //Demon Treasure
        public static string DEMON_TOTEM_DIE = "DEMON_TOTEM_DIE";
        public static string ALL_DEMON_TOTEM_DEAD = "ALL_DEMON_TOTEM_DEAD";
    }
}
