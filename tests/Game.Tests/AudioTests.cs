/*
 * Checks that the menu and Level01 themes, music and ambient, switch as the scenes change, and
 * that the level music plays at the audio manager's current music volume. It also checks that
 * volume and mute settings are read back after Engine.Reset and a second boot. Both tests find the
 * playing track through Playing, which looks at the live sound mediators rather than at the audio
 * manager's own state.
 */
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AudioTests : EngineFixture
	{
		/// <summary>
		/// Gives the source of the one mediator of this type whose source is playing, or null when
		/// none is. SingleOrDefault throws if two such mediators play at once, so the test also
		/// fails when an old theme keeps playing beside a new one.
		/// </summary>
		static AudioSource Playing(AudioType type)
		{
			return Object.FindObjectsOfType<BaseSoundMediator>().Where(m => m.AudioTypeValue == type && m.Source.isPlaying).Select(m => m.Source).SingleOrDefault();
		}

		/// <summary>
		/// The menu theme at the first start (the play menu starts it: the menu's audio is not
		/// there yet as LevelManager loads the menu), the level's theme in the level, and the menu
		/// theme again back in the menu.
		/// </summary>
		[Fact]
		public void TheMenuAtTheFirstStartTheLevelAndBackInTheMenuPlayTheirThemeAtTheMusicVolume()
		{
			MenuScreens2Tests.Boot();
			Assert.Equal("Main_menu_music", Playing(AudioType.MUSIC).clip.name);
			Assert.Equal("Main_menu_ambient", Playing(AudioType.AMBIENT).clip.name);

			// goToSession is set before LoadLevel, and the test waits for the Ready state before
			// setting Start; the level theme is checked only after Start.
			LevelManager.Instance.goToSession = true;
			LevelManager.Instance.LoadLevel(ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal));
			Assert.True(Engine.RunUntil(() => GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Ready, 200), "the level did not load");
			GameManager.Instance.SetState(GameStates.Start);
			AudioSource music = Playing(AudioType.MUSIC);
			Assert.Equal("Level01_music", music.clip.name);
			Assert.Equal(AudioManager.Instance.CurrentMusicVolume, music.volume);
			Assert.Equal("Level01_ambient", Playing(AudioType.AMBIENT).clip.name);

			LevelManager.Instance.BackToMenu();
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MenuScene", 200), "the menu did not load");
			Assert.Equal("Main_menu_music", Playing(AudioType.MUSIC).clip.name);
			Assert.Equal("Main_menu_ambient", Playing(AudioType.AMBIENT).clip.name);
		}

		[Fact]
		public void VolumesAndMutesAreKeptAcrossARestart()
		{
			StartTests.Boot();
			AudioManager.Instance.MusicVolume = 0.2f;
			AudioManager.Instance.SoundMute = true;
			AudioManager.Instance.VoiceVolume = 0.7f;

			// Reset and a second Boot stand for a restart, so only settings that were stored can
			// come back. MusicMute staying false shows that setting SoundMute left the other mute
			// alone.
			Engine.Reset();
			StartTests.Boot();
			Assert.Equal(0.2f, AudioManager.Instance.MusicVolume);
			Assert.True(AudioManager.Instance.SoundMute);
			Assert.False(AudioManager.Instance.MusicMute);
			Assert.Equal(0.7f, AudioManager.Instance.VoiceVolume);
		}
	}
}
