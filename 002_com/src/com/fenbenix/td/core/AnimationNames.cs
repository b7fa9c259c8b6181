/*
 * Holds string names of animation states; MoveComponent compares the playing name with Death. The
 * fields are static but not readonly, so assigning one changes it for every reader.
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// AnimationNames.
    /// </summary>
    public class AnimationNames
    {
        public static string Default = "default";
        public static string None = "none";
        public static string Run = "run";
        public static string Walk = "walk";
        public static string Death = "death";
        public static string Stun = "stun";
        public static string Fall = "fall";
        public static string Spawn = "spawn";
        public static string Despawn = "despawn";
        public static string TowerShoot = "shoot";
        public static string Idle = "idle";
        public static string Idle1 = "idle1";
        public static string Idle2 = "idle2";
        public static string TowerRotation = "rotate";
    }
}
