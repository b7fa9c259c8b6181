/*
 * Bit flags naming sections of a player profile, one bit each from Main = 1 up to GrindLevelSLHard
 * = 8192, so they can be joined with |.
 */
using System;

namespace com.fenbenix.td.logic
{
	[System.FlagsAttribute]
	public enum ProfileParts
	{
		None			= 0,
		Main			= 1 << 0,
		StoryLevels		= 1 << 1,
		CurrentCollection	= 1 << 2,
		BufferCollection	= 1 << 3,
		Talents			= 1 << 4,
		PersonalShop		= 1 << 5,
		TowerDeck		= 1 << 6,
		MagicDeck		= 1 << 7,
		Achieves		= 1 << 8,
		TutorialSteps		= 1 << 9,
		GrindStatistics		= 1 << 10,
		GrindLevelSLEasy	= 1 << 11,
		GrindLevelSLMedium	= 1 << 12,
		GrindLevelSLHard	= 1 << 13,
		/// <summary>
		/// All sets all 14 bits, 0 to 13, which gives 16383.
		/// </summary>
		All			= Main | StoryLevels | CurrentCollection | BufferCollection |
					  Talents | PersonalShop | TowerDeck |
					  MagicDeck | Achieves | TutorialSteps |
					  GrindStatistics | GrindLevelSLEasy | GrindLevelSLMedium | GrindLevelSLHard,
		/// <summary>
		/// Grinds is bits 10 to 13: 1024 + 2048 + 4096 + 8192 = 15360.
		/// </summary>
		Grinds		= GrindStatistics | GrindLevelSLEasy | GrindLevelSLMedium | GrindLevelSLHard,
	}
}
