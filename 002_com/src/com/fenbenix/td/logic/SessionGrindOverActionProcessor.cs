/*
 * Each change is gathered into a ProfileParts mask. The mask starts with the main and
 * grind-statistics parts and grows with the mode's grind-level flag and whatever AddExp and
 * CheckAchieves add, so one SaveCurrentProfile call writes exactly those parts. Profile
 * notifications stay locked for the whole update. Rewards come from four private helpers that read
 * the level's reward config, GlobalPreferences values and talent modifiers.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using UnityEngine;
using com.fenbenix.td.logic;

namespace com.fenbenix.td.logic
{
  /// <summary>
  /// Handles the end of a random-mode (grind) level: records the result and saves it, and on a win
  /// pays silver and experience, rolls new loot and regenerates the grind.
  /// </summary>
  public class SessionGrindOverActionProcessor : IActionProcessor
  {
    #region IActionProcessor Members

    public object Process( ServerAction action )
    {
      // Any action that is not a SessionAction falls through to error 101 with no profile change.
      SessionAction sa = action as SessionAction;
      SessionActionResult res = new SessionActionResult();

      res.Type = ServerActionTypes.SessionGrindOver;

      if ( sa != null )
      {
        // Released in the finally block, so an exception part-way through still unlocks
        // notifications.
        ProfileManager.Instance.Profile.LockNotification();

        try
        {
          LevelStatistic ls = ProfileManager.Instance.Profile.GetLevelStatistic( sa.LevelKey, sa.Mode );

          ProfileParts parts = ProfileParts.Main | ProfileParts.GrindStatistics;

          ProfileManager.Instance.Profile.LastLevel = sa.LevelKey;
          ProfileManager.Instance.Profile.LastMode = sa.Mode;

          // Games are counted for every result; a state other than Win or Lose only bumps this
          // counter.
          ls.GamesCount++;
          if ( sa.Result == GameStates.Lose )
          {
            ls.Loses++;
          }

          // Created before the result check, so a loss returns an empty reward object rather than
          // none.
          res.Return = new SessionReward();

          if ( sa.Result == GameStates.Win )
          {
            ls.Wins++;

            // Marks which difficulty's grind level data changed; any other mode adds no flag.
            switch ( sa.Mode )
            {
              case GameModes.RandomEasy:
                parts |= ProfileParts.GrindLevelSLEasy;
                break;
              case GameModes.RandomMedium:
                parts |= ProfileParts.GrindLevelSLMedium;
                break;
              case GameModes.RandomHard:
                parts |= ProfileParts.GrindLevelSLHard;
                break;
            }

            // Bonus silver is computed from the base after its talent modifier, and
            // CalcBonusSilver applies the modifier again to the bonus.
            int baseSilver = CalcBaseSilver( ls );
            int bonusSilver = CalcBonusSilver( baseSilver, sa.Life, ls );
            int baseExp = CalcBaseExp( ls );
            int bonusExp = CalcBonusExp( baseExp, sa.Life, sa.SellPool, sa.Prime, ls );

            bool levelup = false;

            if ( baseSilver + bonusSilver > 0 )
            {
              ProfileManager.Instance.Profile.Silver += ( baseSilver + bonusSilver );
            }

            if ( baseExp + bonusExp > 0 )
            {
              levelup = ProfileHelper.AddExp( baseExp + bonusExp, ProfileManager.Instance.Profile, ref parts );
            }

            // The loot roll uses the level's reward-drop value and replaces any loot already
            // stored on the profile.
            int rg = ls.LevelSL.reward.rewardDrop.rg;
            Loot l = ProfileHelper.CreateLoot( rg, LootTypes.LootGame );
            ProfileManager.Instance.Profile.Loot = l;

            res.Return.BaseSilver = baseSilver;
            res.Return.BonusSilver = bonusSilver;
            res.Return.TotalSilver = baseSilver + bonusSilver;

            res.Return.BaseExp = baseExp;
            res.Return.BonusExp = bonusExp;
            res.Return.TotalExp = baseExp + bonusExp;

            res.Return.LevelUp = levelup;


            GrindsHelper.GenerateGrind( sa.LevelKey, sa.Mode, ProfileManager.Instance.Profile );

            //Achieves
            AchieveHelper ah = new AchieveHelper( ProfileManager.Instance.Profile );
            // Grind sessions pass zero stars to the achievement check.
            ah.CheckAchieves( sa, 0, ref parts );
          }

          // Saving runs for wins and losses; a sync follows only on a win when a SyncManager
          // exists and reports CanSync.
          ProfileStorage.Instance.SaveCurrentProfile( parts );

          if ( sa.Result == GameStates.Win && SyncManager.Instance != null && SyncManager.Instance.CanSync )
          {
            ProfileManager.Instance.SyncProfile();
          }
        }
        catch ( Exception e )
        {
          Logger.LogWarning( e.Message );

          res.Error = new ServerError();
          // 666 marks any exception thrown while updating; its message is passed through.
          res.Error.Id = 666;
          res.Error.Message = e.Message;
        }
        finally
        {
          ProfileManager.Instance.Profile.UnlockNotification( true );
        }
      }
      else
      {
        res.Error = new ServerError();
        res.Error.Id = 101;
        res.Error.Message = "Incorrect type of request";
      }

      return res;
    }

    /// <summary>
    /// The cast truncates toward zero after the talent modifier, so 99.9 becomes 99.
    /// </summary>
    private int CalcBaseSilver( LevelStatistic ls )
    {
      float res = ls.LevelSL.reward.rewardMoney.baseMoney;
      res = BaseTalent.Instance.ModFloatType( res, TalentsNameTypes.IncreaseSilverBonus );
      return (int)res;

    }

    private int CalcBaseExp( LevelStatistic ls )
    {
      float res = ls.LevelSL.reward.rewardXP.baseXP;
      res = BaseTalent.Instance.ModFloatType( res, TalentsNameTypes.IncreaseExpBonus );

      return (int)res;
    }

    /// <summary>
    /// Example with silverBonus4SavedLife 2 and silverBonus4SavesAllLifes 10, baseSilver 100 and 20
    /// lives left: 1 × 2 × 20 = 40 plus 1 × 10 = 10, giving 50 before the talent modifier. The
    /// all-lives part applies only when exactly 20 lives remain.
    /// </summary>
    private int CalcBonusSilver( int baseSilver, int lifeLeft, LevelStatistic ls )
    {
      int liveContExpBonus = (int)20;

      float bonus = 0;

      float silverBonusLife = GlobalPreferences.Instance.GetValue( "silverBonus4SavedLife" ).ToFloat();
      bonus += ( ( baseSilver / 100f ) * silverBonusLife ) * lifeLeft;

      float silverBonusAllLifes = GlobalPreferences.Instance.GetValue( "silverBonus4SavesAllLifes" ).ToFloat();
      if ( lifeLeft == liveContExpBonus )
      {
        bonus += ( baseSilver / 100f ) * silverBonusAllLifes;
      }

      bonus = BaseTalent.Instance.ModFloatType( bonus, TalentsNameTypes.IncreaseSilverBonus );

      return (int)bonus;
    }

    /// <summary>
    /// Same shape as the silver bonus, plus a money term (endMoney − sellPool) / xpBonus4SavedMoney
    /// added whatever its sign; with endMoney 500, sellPool 100 and a divisor of 40 that term adds
    /// 10.
    /// </summary>
    private int CalcBonusExp( int baseExp, int lifeLeft, int sellPool, int endMoney, LevelStatistic ls )
    {
      int liveContExpBonus = (int)20;

      float bonus = 0;

      float xpBonusLife = GlobalPreferences.Instance.GetValue( "xpBonus4SavedLife" ).ToFloat();
      bonus += ( ( baseExp / 100f ) * xpBonusLife ) * lifeLeft;

      float xpBonusAllLifes = GlobalPreferences.Instance.GetValue( "xpBonus4SavesAllLifes" ).ToFloat();
      if ( lifeLeft == liveContExpBonus )
      {
        bonus += ( baseExp / 100f ) * xpBonusAllLifes;
      }

      float momentMoneyBonusBase = GlobalPreferences.Instance.GetValue( "xpBonus4SavedMoney" ).ToFloat();
      bonus += ( endMoney - sellPool ) / momentMoneyBonusBase;

      bonus = BaseTalent.Instance.ModFloatType( bonus, TalentsNameTypes.IncreaseExpBonus );

      return (int)bonus;
    }

    #endregion
  }
}
