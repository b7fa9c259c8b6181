using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.model;
using UnityEngine;
using Xunit;
using static Game.Tests.MenuScreens2Tests;

namespace Game.Tests
{
	/// <summary>
	/// The talents screen that the start builds, reached by the map's talents button.
	/// </summary>
	public class ForgeAndTalentScreensTests : EngineFixture
	{
		static Profile Profile { get { return ProfileManager.Instance.Profile; } }

		[Fact]
		public void TheTalentsBuyButtonBuysTheChosenTalentWhichTheNextStartReads()
		{
			OpenOverMap("TalentButton", "TalentsPanel");
			// The grid's cells, made in the menu's Start, start on the next frame.
			Engine.Frames(2);
			TalentsGridController grid = Find("TalentsMenu/Grid").GetComponent<TalentsGridController>();
			TalentDeckController deck = Find("TalentsMenu/DeckHolder/TalentsDeck").GetComponent<TalentDeckController>();
			int gold = Profile.Gold;
			Talent talent = Profile.Talents["1"];
			Assert.Equal(0, talent.Level);
			Assert.Equal(Profile.Talents.Count, grid._talentIconsList.Count);
			// The first opening shows the talents tutorial, on its buy step.
			Assert.True(TutorialManager.Instance.isShown);
			Assert.Equal("TalentsBuyButton", TutorialManager.Instance.CurrentAction.triggerValue);

			Click("TalentsMenu/Grid/001");
			Assert.Same(talent, deck.ActiveTalent);
			Click("TalentsDeck/PlusButton");
			Click(OpenBox().buttonRight);
			Engine.Frame();
			Assert.Equal(1, Profile.Talents["1"].Level);
			Assert.Equal(gold - talent.TalentSL.price, Profile.Gold);
			// The purchase moves the tutorial to its last step, which Back ends as it closes the panel.
			Assert.Equal("BackButton", TutorialManager.Instance.CurrentAction.triggerValue);
			Click("TalentsPanel/BackButton");
			Assert.True(Engine.RunUntil(() => !SecondaryMenu.Changing && SecondaryMenu.CurrentPanel == null, 100));
			Assert.False(TutorialManager.Instance.isShown);
			Assert.Empty(Errors);

			Engine.Reset();
			OpenOverMap("TalentButton", "TalentsPanel");
			Assert.Equal(1, Profile.Talents["1"].Level);
			Assert.Equal(gold - talent.TalentSL.price, Profile.Gold);
			Assert.False(TutorialManager.Instance.isShown);
		}
	}
}
