/*
 * Plain value holder of three integer bonuses, which GCPlayer carries for each player.
 */
namespace com.fenbenix.td.core
{
	public struct FriendBonus
	{
		public int health;
		public int speed;
		public int range;
	}
}
