/*
 * Value record for one player: identity, friend and authentication flags, a FriendBonus, and
 * active and toggled flags.
 */
using com.fenbenix.td.core;

namespace com.fenbenix.td.gamecenter
{
	public struct GCPlayer
	{
		public bool isMe;
		public string playerID;
		public string alias;
		public bool isFriend;
		public bool isAuthenticated;
		public FriendBonus bonus;
		public bool active;
		public bool toggled;
	}
}
