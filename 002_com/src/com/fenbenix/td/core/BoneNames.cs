/*
 * Two static, assignable bone name strings, one for each rotation axis.
 */
namespace com.fenbenix.td.core
{
    /// <summary>
    /// BoneNames.
    /// </summary>
    public class BoneNames
    {
        public static string Bone_RotY = "RotateY";
        public static string Bone_RotX = "RotateX";
    }
}
