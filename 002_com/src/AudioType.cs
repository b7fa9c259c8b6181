/// <summary>
/// What an emitter plays. Music, sounds and voices each have their own volume and mute setting;
/// ambient follows the sound volume.
/// </summary>
public enum AudioType {
	SOUND,
	MUSIC,
	AMBIENT,
	VOICE
};
