namespace com.fenbenix.td.core
{
    public sealed class EnemyMask
    {
        public int value { get; set; }

        // Disabled validation to enable switching between bundled and not bundled resources
        public static string MaskToName(int mask)
        {
            // Every mask maps to the same name and every name maps to 0, so no enemy filtering
            // takes place.
            return "mask";
        }

        public static int NameToMask(string enemyName)
        {
			return 0;
        }
    }
}
