namespace com.fenbenix.td.map
{
	/// <summary>
	/// Tile sprite ids (gid) of the map files; a tile's gid is compared with these cast to uint.
	/// </summary>
	public enum GridObjectSpriteType : uint
	{
		BuildTile = 1,
		Grass = 2,
		Rune = 3,
		Totem = 4,
		RoadRoadTransition = 5,
		RunewithEnchantment = 6,
		GrassWithTotemPlacement = 7,
		Desert = 8,
	}
}
