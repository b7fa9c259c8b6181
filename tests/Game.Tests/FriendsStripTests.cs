using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The friends strip that the start builds on the play menu: the strip (its open/minimize
	/// tweens and the friends panel controller) with the scene-wide objects it finds by name, the
	/// deck prefab it instantiates and the friend card prefab the deck fills. The friends are the profile's
	/// Friends, which only the profile answer brings (the MockServer has no GetFriends processor),
	/// so the tests give the MockServer a default profile with friends and load it.
	/// </summary>
	public class FriendsStripTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		// The strip's positions: the strip root comes up from Closed to shown (mini tween), the deck
		// rises from minimized to opened (opened tween).
		static readonly Vector3 RootClosed = new Vector3(0, -200, 0), RootShown = Vector3.zero;
		static readonly Vector3 DeckMinimized = new Vector3(0, -80, 0), DeckOpened = Vector3.zero;

		/// <summary>The start's strip's parts the tests reach.</summary>
		class Strip
		{
			public UIPanelManager menu;
			public FriendsPanelController controller;
			public UITweenContainer mini;
			public UITweenContainer opened;
			public UICheckbox upDown;
			public UIButtonController right;
			public UIButtonController left;

			public FriendsDeckPanelController Deck { get { return controller.GetComponentInChildren<FriendsDeckPanelController>(); } }

			/// <summary>The friend cards in the deck, in their order.</summary>
			public FriendsDeckCard[] Cards { get { return Deck._deckCards.ToArray(); } }

			public string[] Names { get { return Cards.Select(c => c.transform.FindChild("Label").GetComponent<UILabel>().text).ToArray(); } }

			/// <summary>
			/// The state the player sees: the strip down is Closed, up with the deck down is
			/// Minimized, up with the deck risen is Opened.
			/// </summary>
			public FriendsPanelState Shown
			{
				get
				{
					if (controller.transform.localPosition == RootClosed) return FriendsPanelState.Closed;
					Assert.Equal(RootShown, controller.transform.localPosition);
					if (Deck.transform.localPosition == DeckMinimized) return FriendsPanelState.Minimized;
					Assert.Equal(DeckOpened, Deck.transform.localPosition);
					return FriendsPanelState.Opened;
				}
			}

			/// <summary>A frame, then frames until both tween groups and the steps between them have ended.</summary>
			public void Settle()
			{
				Engine.Frame();
				Assert.True(Engine.RunUntil(() => !mini.Playing && !opened.Playing && !controller.activatedTween, 200));
			}
		}

		/// <summary>
		/// The strip the start built on its play menu: the up/down checkbox, the slide buttons,
		/// the mini tween that brings the strip up, and the strip with its opened tween.
		/// </summary>
		static Strip StartStrip()
		{
			var s = new Strip();
			s.menu = MainMenu;
			s.controller = Find("PlayMenuPanel/FriendsPanel").GetComponent<FriendsPanelController>();
			s.mini = Find("PlayMenuPanel/MiniTweenCont").GetComponent<UITweenContainer>();
			s.opened = s.controller.GetComponent<UITweenContainer>();
			s.upDown = Find("PlayMenuPanel/UpDownButton").GetComponent<UICheckbox>();
			s.right = Find("PlayMenuPanel/SlideRight").GetComponent<UIButtonController>();
			s.left = Find("PlayMenuPanel/SlideLeft").GetComponent<UIButtonController>();
			return s;
		}

		/// <summary>
		/// The profile answer with friends: the bundled default profile with a Friends node, given
		/// to the MockServer as its default profile and loaded.
		/// </summary>
		static void LoadFriends(params (string id, string name, int score)[] friends)
		{
			string players = string.Join(",", friends.Select(f => "{\"name\":\"Player\",\"children\":[{\"name\":\"Id\",\"data\":\"" + f.id + "\"},{\"name\":\"Name\",\"data\":\"" + f.name + "\"},{\"name\":\"AvatarURL\",\"data\":\"local\"},{\"name\":\"Score\",\"data\":\"" + f.score + "\"}]}"));
			string text = ((TextAsset)Resources.Load("TextResources/Profiles/default_profile")).text.TrimEnd();
			text = text.Substring(0, text.Length - 2) + ",{\"name\":\"Friends\",\"action\":\"Update\",\"children\":[" + players + "]}]}";
			MockServer.Instance.defaultProfile = new TextAsset(text);
			MockServer.Instance.ignoreSavedProfileOnStart = true;
			ITransaction loaded = ProfileManager.Instance.LoadProfile();
			Assert.True(loaded.IsDone && loaded.Error == null);
		}

		static readonly (string, string, int)[] Six =
		{
			("f1", "Anna", 600), ("f2", "Boris", 500), ("f3", "Clara", 400), ("f4", "Dmitri", 300), ("f5", "Elena", 200), ("f6", "Fedor", 100),
		};

		[Fact]
		public void TheStripOpensWithTheProfilesFriendsAroundThePlayerOnceTheProfileBringsThem()
		{
			Boot();
			Strip s = StartStrip();
			s.Settle();
			// No friends but the player: the strip stays closed.
			Assert.Equal(FriendsPanelState.Closed, s.Shown);

			LoadFriends(Six);
			s.Settle();

			Assert.Equal(FriendsPanelState.Opened, s.Shown);
			// Four friends above the player, then the player (last, with no score) as the fifth.
			Assert.Equal(new[] { "Anna", "Boris", "Clara", "Dmitri", Profile.Name }, s.Names);
			Assert.Equal(new[] { 1, 2, 3, 4, 7 }, s.Cards.Select(c => c.cardPlayer.position));
			Assert.Equal(StateEnumFriends.Mine, s.Cards[4].currentState);
			Assert.True(s.Cards[4].mineSprite.enabled);
			Assert.True(s.Cards[0].firstSprite.enabled);
			Assert.Equal("7", s.Cards[4].transform.FindChild("Prize").GetComponent<IconTextFieldController>().label.text);
			Assert.Same(ResourceManager.Instance.GetAvatarMaterial("f1", "local"), s.Cards[0].iconTexture.material);
			Assert.False(s.left.IsEnabled);
			Assert.True(s.right.IsEnabled);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheUpDownButtonMinimizesAndReopensAndLeavingTheMenuClosesStepByStepThenReopensAsLeft()
		{
			Boot();
			Strip s = StartStrip();
			LoadFriends(Six);
			s.Settle();
			Assert.Equal(FriendsPanelState.Opened, s.Shown);

			Click(s.upDown);
			s.Settle();
			Assert.Equal(FriendsPanelState.Minimized, s.Shown);
			Click(s.upDown);
			s.Settle();
			Assert.Equal(FriendsPanelState.Opened, s.Shown);

			// Leaving the play menu from Opened goes down one state at a time: the deck first, then
			// the strip.
			s.menu.StartSetCurrentPanel("CreditsPanel");
			Assert.True(Engine.RunUntil(() => s.opened.Playing || s.mini.Playing, 10));
			Assert.True(s.opened.Playing);
			Assert.False(s.mini.Playing);
			Assert.True(Engine.RunUntil(() => !s.opened.Playing, 100));
			Assert.Equal(FriendsPanelState.Minimized, s.Shown);
			Assert.True(s.mini.Playing);
			s.Settle();
			Assert.Equal(FriendsPanelState.Closed, s.Shown);
			Go(s.menu, "PlayMenuPanel");
			s.Settle();
			Assert.Equal(FriendsPanelState.Opened, s.Shown);

			// Minimized, it closes at once with the strip and comes back minimized.
			Click(s.upDown);
			s.Settle();
			Go(s.menu, "CreditsPanel");
			s.Settle();
			Assert.Equal(FriendsPanelState.Closed, s.Shown);
			Go(s.menu, "PlayMenuPanel");
			s.Settle();
			Assert.Equal(FriendsPanelState.Minimized, s.Shown);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}

		[Fact]
		public void TheArrowsPageThroughTheFriendsKeepingThePlayersCardAndStopAtTheEnds()
		{
			Boot();
			Strip s = StartStrip();
			LoadFriends(Six);
			s.Settle();
			UIGrid grid = s.Deck.GetComponentInChildren<UIGrid>();

			Click(s.right);
			Engine.Frame();
			Assert.Equal(new[] { 2, 3, 4, 5, 7 }, s.Cards.Select(c => c.cardPlayer.position));
			Assert.True(s.left.IsEnabled);
			Click(s.right);
			Engine.Frame();
			Assert.Equal(new[] { "Clara", "Dmitri", "Elena", "Fedor", Profile.Name }, s.Names);
			Assert.Equal(5, grid.transform.childCount);
			// The last friend is in: the right arrow is off and its click does nothing.
			Assert.False(s.right.IsEnabled);
			Click(s.right);
			Assert.Equal(new[] { 3, 4, 5, 6, 7 }, s.Cards.Select(c => c.cardPlayer.position));

			// Back left, the card dropped is the friend next to the player's card at the end.
			Click(s.left);
			Click(s.left);
			Engine.Frame();
			Assert.Equal(new[] { 1, 2, 3, 4, 7 }, s.Cards.Select(c => c.cardPlayer.position));
			Assert.Equal(StateEnumFriends.Mine, s.Cards[4].currentState);
			Assert.False(s.left.IsEnabled);
			Click(s.left);
			Assert.Equal(5, s.Cards.Length);
			Assert.Equal(5, grid.transform.childCount);
			Assert.True(Errors.Count == 0, string.Join("\n----\n", Errors));
		}
	}
}
