/// <summary>
/// The screens AudioManager.StartMusic picks the theme for: a level (its key given separately),
/// the main menu, the credits and the level selection.
/// </summary>
public enum MusicList {
	GAME_MUSIC,
	MENU_MUSIC,
	CREDITS_MUSIC,
	LEVEL_SELECT_MUSIC
};
