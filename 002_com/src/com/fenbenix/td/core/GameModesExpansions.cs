/*
 * Adds an IsRandom extension to GameModes that is true only for RandomEasy, RandomMedium and
 * RandomHard.
 */
namespace com.fenbenix.td.core
{
    public static class GameModesExpansions
	{
		public static bool IsRandom(this GameModes mode)
		{
			return (mode == com.fenbenix.td.core.GameModes.RandomEasy || mode == com.fenbenix.td.core.GameModes.RandomHard || mode == com.fenbenix.td.core.GameModes.RandomMedium);
		}
    }
}
