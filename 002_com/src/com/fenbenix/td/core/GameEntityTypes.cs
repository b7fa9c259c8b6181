/*
 * Static strings naming entity categories. Most values differ from their field names, for example
 * "towers" for Tower and "creeps" for Creep, so code that matches strings must use these values
 * rather than the field names. The fields are assignable, so changing one at runtime affects every
 * lookup that reads it.
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// GameEntityTypes.
    /// </summary>
    public class GameEntityTypes
    {
        public static string Unknown = "unknown";
        public static string Tower = "towers";
        public static string Random = "random";
        public static string Tutorial = "tutorial";
        public static string EncyclopediaStorySL = "story";
        public static string Shooter = "shooters";
        public static string Magic_Shooter = "magic_shooters";
        public static string Creep = "creeps";
        public static string Magic = "magic";
        public static string Talent = "talents";
        public static string Hints = "hints";
        public static string Enchant = "enchants";
        public static string Upgrade = "upgrades";
        public static string Tile = "tiles";
        public static string Bullet = "bullets";
        public static string Path_Hint = "path_hint";
        public static string Prime = "primes";
        public static string MapObjects = "mapObjects";
        public static string Runes = "runes";
        public static string Totems = "totems";
        public static string Achieves = "achieves";
        public static string Lives = "lives";
        public static string Random_Groups = "random_groups";
    }
}
