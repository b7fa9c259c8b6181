/*
 * Talk tones from None = 0 through Positive = 3, with MAX = 4.
 */
namespace com.fenbenix.td.core
{
	[System.Serializable]
	public enum TalkTypes
	{
		None = 0,
		Aggresive = 1,
		Neutral = 2,
		Positive = 3,
		MAX
	}
}
