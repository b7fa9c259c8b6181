/*
 * Turns a finished story-level session into profile changes. On a win it grants gold for newly
 * earned stars, silver and experience, and score for any gain on the level's best. On the first
 * win it also unlocks the next level, generates grinds and hands out reward cards, drop cards and
 * a possible preorder bonus. Changed parts go into a ProfileParts mask that is saved in one call
 * and synced on a win. The private calculators return base, life-bonus and total values in a
 * SessionCalcedResult.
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
  public class SessionOverActionProcessor : IActionProcessor
  {
    #region IActionProcessor Members

    public object Process( ServerAction action )
    {
      SessionAction sa = action as SessionAction;
      SessionActionResult res = new SessionActionResult();

      res.Type = ServerActionTypes.SessionOver;

      if ( sa != null )
      {
        ProfileManager.Instance.Profile.LockNotification();

        try
        {
          // The statistic is fetched for Normal mode whatever the session mode, while LastMode
          // below records the session's own mode.
          LevelStatistic ls = ProfileManager.Instance.Profile.GetLevelStatistic( sa.LevelKey, GameModes.Normal );

          ProfileParts parts = ProfileParts.Main;

          ProfileManager.Instance.Profile.LastLevel = sa.LevelKey;
          ProfileManager.Instance.Profile.LastMode = sa.Mode;
          // Wins is incremented before the reward calculations. On a level's first win ls.Wins is
          // therefore 1, so the first-win bonuses apply and CalcPenalty cuts nothing.
          ls.GamesCount++;
          if ( sa.Result == GameStates.Lose )
          {
            ls.Loses++;
          }

          if ( sa.Result == GameStates.Win )
          {
            ls.Wins++;
          }
          // Story-level data is saved for every result, win or loss.
          parts |= ProfileParts.StoryLevels;

          if ( sa.Result == GameStates.Win )
          {
            int stars = CalcStars( sa.Life );
            // Gold is paid only for stars beyond the stored best: going from 1 to 3 stars gives 2
            // gold, and repeating 3 stars gives none.
            if ( stars > ls.Stars )
            {
              ProfileManager.Instance.Profile.Gold += ( stars - ls.Stars );
              ls.Stars = stars;
            }

            SessionCalcedResult baseSilver = CalcSilver( ls, sa.Life );
            if ( baseSilver.totalValue > 0 )
            {
              ProfileManager.Instance.Profile.Silver += (int)baseSilver.totalValue;
            }

            bool levelup = false;
            SessionCalcedResult baseExp = CalcExp( ls, sa.Life, sa.Prime, sa.SellPool );
            if ( baseExp.totalValue > 0 )
            {
              levelup = ProfileHelper.AddExp( (int)baseExp.totalValue, ProfileManager.Instance.Profile, ref parts );
            }

            bool newbestscore = false;

            SessionCalcedResult baseScore = CalcScore( ls, sa.Life, sa.Prime, sa.SellPool );
            // Profile score grows by the improvement only: beating a best of 800 with 950 adds 150
            // to the total and stores 950.
            if ( (int)baseScore.totalValue > ls.Score )
            {
              newbestscore = true;
              ProfileManager.Instance.Profile.Score += ( (int)baseScore.totalValue - ls.Score );
              ls.Score = (int)baseScore.totalValue;
            }

            // Return is assigned only on a win; a loss leaves it unset here.
            res.Return = new SessionReward();

            res.Return.BaseScore = (int)baseScore.baseValue;
            res.Return.LifeScore = (int)baseScore.lifeValue;
            res.Return.TotalScore = (int)baseScore.totalValue;

            res.Return.BaseSilver = (int)baseSilver.baseValue;
            res.Return.LifeSilver = (int)baseSilver.lifeValue;
            res.Return.TotalSilver = (int)baseSilver.totalValue;

            res.Return.BaseExp = (int)baseExp.baseValue;
            res.Return.LifeExp = (int)baseExp.lifeValue;
            res.Return.TotalExp = (int)baseExp.totalValue;

            res.Return.Stars = stars;
            res.Return.NewHighScore = newbestscore;
            res.Return.LevelUp = levelup;

            // Runs once per level, on the win that brings Wins to 1.
            if ( ls.Wins == 1 )
            {
              LevelStatistic next = null;

              ProfileManager.Instance.Profile.ProgressLevel = sa.LevelKey;
              next = ProfileManager.Instance.Profile.GetNextLevel( ls );

              ls.Status = LevelStatuses.Passed;

              // Grinds are generated for the next level when there is one, otherwise for this
              // level.
              if ( next != null )
              {
                next.Status = LevelStatuses.ForPass;

                if ( GrindsHelper.TryGenerateGrinds( next, ProfileManager.Instance.Profile ) )
                {
                  parts |= ProfileParts.Grinds;
                }
              }
              else
              {
                if ( GrindsHelper.TryGenerateGrinds( ls, ProfileManager.Instance.Profile ) )
                {
                  parts |= ProfileParts.Grinds;
                }
              }

              if ( ls.LevelSL.reward.rewardCards != null && ls.LevelSL.reward.rewardCards.Length > 0 )
              {
                for ( int i = 0; i < ls.LevelSL.reward.rewardCards.Length; i++ )
                {
                  Card c = ProfileHelper.CreateCard( ls.LevelSL.reward.rewardCards[i] );
                  // Cards go into the buffer collection keyed by their Id, where
                  // TakeCardActionProcessor looks them up.
                  ProfileManager.Instance.Profile.BufferCollection.Add( c.Id, c );
                  parts |= ProfileParts.BufferCollection;
                }
              }

              if ( ls.LevelSL.reward.rewardDrop != null && ls.LevelSL.reward.rewardDrop.rg > 0 )
              {
                // The drop value selects cards, and each is re-created through CreateCard from its
                // Key before being stored.
                Card[] drop = ProfileHelper.GenerateCards( ls.LevelSL.reward.rewardDrop.rg );

                for ( int i = 0; i < drop.Length; i++ )
                {
                  Card c = ProfileHelper.CreateCard( drop[i].Key );
                  ProfileManager.Instance.Profile.BufferCollection.Add( c.Id, c );
                  parts |= ProfileParts.BufferCollection;
                }
              }

              //preorder bonus classic player
              string preorderBonusLevel = GlobalPreferences.Instance.GetValue( "preorderBonusLevel" ).ToString().ToUpper();
              // The bonus needs a case-insensitive match with the preorderBonusLevel preference, a
              // Steam login and a Steam proxy reporting a preorder; it is stored on the profile as
              // booster loot.
              if ( ls.LevelKey.ToUpper() == preorderBonusLevel &&
                  ProfileManager.LoginType == LoginTypes.Steam &&
                  SteamAPIProxy.Instance != null &&
                  SteamAPIProxy.Instance.IsPreordered() )
              {
                int presorterBonusRG = GlobalPreferences.Instance.GetValue( "preorderBonusRG" ).ToInt();
                Loot preorderBonus = ProfileHelper.CreateLoot( presorterBonusRG, LootTypes.Booster );
                preorderBonus.Description = "#PREORDER_BONUS";
                ProfileManager.Instance.Profile.Preorder = preorderBonus;
              }
            }

            //Achieves
            AchieveHelper ah = new AchieveHelper( ProfileManager.Instance.Profile );
            ah.CheckAchieves( sa, stars, ref parts );
          }

          // Saved for wins and losses; a sync follows only on a win when a SyncManager exists and
          // reports CanSync.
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

    #endregion

    /// <summary>
    /// Score starts from the level's base XP, with no penalty or talent modifier. lifeValue ends as
    /// the life bonus alone. totalValue also adds (primeLeft − sellPool) / ScoreBonus4SavedMoney
    /// whatever its sign. Example: base 100, ScoreBonus4SavedLife 1, 10 lives and a zero money term
    /// give a life bonus of 10 and a total of 110.
    /// </summary>
    private SessionCalcedResult CalcScore( LevelStatistic ls, int lifeLeft, int primeLeft, int sellPool )
    {
      SessionCalcedResult res = new SessionCalcedResult();

      int liveContExpBonus = (int)20;

      float expBase = ls.LevelSL.reward.rewardXP.baseXP;

      res.baseValue = expBase;
      res.lifeValue = expBase;
      res.totalValue = expBase;

      float xpBonusLife = GlobalPreferences.Instance.GetValue( "ScoreBonus4SavedLife" ).ToFloat();
      res.lifeValue += ( expBase / 100 ) * xpBonusLife * lifeLeft;
      res.totalValue += ( expBase / 100 ) * xpBonusLife * lifeLeft;

      float xpBonusAllLifes = GlobalPreferences.Instance.GetValue( "ScoreBonus4SavesAllLifes" ).ToFloat();
      if ( lifeLeft == liveContExpBonus )
      {
        res.lifeValue += ( expBase / 100 ) * xpBonusAllLifes;
        res.totalValue += ( expBase / 100 ) * xpBonusAllLifes;
      }

      float momentMoneyBonusBase = GlobalPreferences.Instance.GetValue( "ScoreBonus4SavedMoney" ).ToFloat();
      res.totalValue += ( primeLeft - sellPool ) / momentMoneyBonusBase;

      res.lifeValue -= res.baseValue;

      return res;
    }

    /// <summary>
    /// First-win bonus money is added to the base. The penalty hits all three values, the talent
    /// modifier only totalValue, and subtracting the base leaves lifeValue as the bonus alone.
    /// Example: base 100, silverBonus4SavedLife 2, silverBonus4SavesAllLifes 10, 20 lives, first
    /// win: 100 + 40 + 10 = 150 total before talent, life bonus 50.
    /// </summary>
    private SessionCalcedResult CalcSilver( LevelStatistic ls, int lifeLeft )
    {
      SessionCalcedResult res = new SessionCalcedResult();

      int liveContExpBonus = (int)20;

      float baseMoney = ls.LevelSL.reward.rewardMoney.baseMoney;

      if ( ls.Wins == 1 )
      {
        baseMoney += ls.LevelSL.reward.rewardMoney.bonus;
      }

      res.baseValue = baseMoney;
      res.lifeValue = baseMoney;
      res.totalValue = baseMoney;

      float silverBonusLife = GlobalPreferences.Instance.GetValue( "silverBonus4SavedLife" ).ToFloat();
      res.lifeValue += ( baseMoney / 100 ) * silverBonusLife * lifeLeft;
      res.totalValue += ( baseMoney / 100 ) * silverBonusLife * lifeLeft;

      float silverBonusAllLifes = GlobalPreferences.Instance.GetValue( "silverBonus4SavesAllLifes" ).ToFloat();
      if ( lifeLeft == liveContExpBonus )
      {
        res.lifeValue += ( baseMoney / 100 ) * silverBonusAllLifes;
        res.totalValue += ( baseMoney / 100 ) * silverBonusAllLifes;
      }

      res.baseValue = CalcPenalty( ls, res.baseValue );
      res.lifeValue = CalcPenalty( ls, res.lifeValue );
      res.totalValue = CalcPenalty( ls, res.totalValue );

      res.totalValue = BaseTalent.Instance.ModFloatType( res.totalValue, TalentsNameTypes.IncreaseSilverBonus );

      res.lifeValue -= res.baseValue;

      return res;
    }

    /// <summary>
    /// Follows CalcSilver but starts from base XP plus the first-win XP bonus. totalValue alone
    /// gets an extra money term, and only when primeLeft exceeds sellPool.
    /// </summary>
    private SessionCalcedResult CalcExp( LevelStatistic ls, int lifeLeft, int primeLeft, int sellPool )
    {
      SessionCalcedResult res = new SessionCalcedResult();

      float expBase = ls.LevelSL.reward.rewardXP.baseXP;

      if ( ls.Wins == 1 )
      {
        expBase += ls.LevelSL.reward.rewardXP.bonus;
      }

      res.baseValue = expBase;
      res.lifeValue = expBase;
      res.totalValue = expBase;

      int liveContExpBonus = (int)20;

      float xpBonusLife = GlobalPreferences.Instance.GetValue( "xpBonus4SavedLife" ).ToFloat();
      res.lifeValue += expBase * ( xpBonusLife * (float)lifeLeft / 100f );
      res.totalValue += expBase * ( xpBonusLife * (float)lifeLeft / 100f );

      float xpBonusAllLifes = GlobalPreferences.Instance.GetValue( "xpBonus4SavesAllLifes" ).ToFloat();
      if ( lifeLeft == liveContExpBonus )
      {
        res.lifeValue += expBase * ( xpBonusAllLifes / 100f );
        res.totalValue += expBase * ( xpBonusAllLifes / 100f );
      }

      if ( primeLeft > sellPool )
      {
        float momentMoneyBonusBase = GlobalPreferences.Instance.GetValue( "xpBonus4SavedMoney" ).ToFloat();
        res.totalValue += ( ( primeLeft - sellPool ) / momentMoneyBonusBase );
      }

      res.baseValue = CalcPenalty( ls, res.baseValue );
      res.lifeValue = CalcPenalty( ls, res.lifeValue );
      res.totalValue = CalcPenalty( ls, res.totalValue );

      res.totalValue = BaseTalent.Instance.ModFloatType( res.totalValue, TalentsNameTypes.IncreaseExpBonus );

      res.lifeValue -= res.baseValue;

      return res;
    }

    /// <summary>
    /// Cuts the value by stepPenalty percent for every full stepWin wins after the first, floored
    /// at zero. With stepWin 3 and stepPenalty 10, Wins 1 to 3 give no cut, and Wins 7 gives 6 / 3
    /// = 2 steps, multiplying the value by 0.8.
    /// </summary>
    private float CalcPenalty( LevelStatistic ls, float value )
    {
      float stepWin = GlobalPreferences.Instance.GetValue( "stepWin" ).ToFloat();
      float individualhodprc = GlobalPreferences.Instance.GetValue( "stepPenalty" ).ToFloat() / 100f;
      float realWins = (float)( ls.Wins - 1 );

      float perpen = realWins / stepWin;
      return Mathf.Max( 0, value * ( 1 - ( (int)perpen ) * individualhodprc ) );
    }

    /// <summary>
    /// 20 or more lives give 3 stars, 10 to 19 give 2, fewer give 1.
    /// </summary>
    private int CalcStars( int lifeLeft )
    {
      if ( lifeLeft >= 20 )
        return 3;

      if ( lifeLeft >= 10 )
        return 2;

      return 1;
    }
  }

  /// <summary>
  /// Result of a reward calculation: baseValue before bonuses, lifeValue the life-based bonus once
  /// the base is subtracted, totalValue the full amount granted.
  /// </summary>
  public class SessionCalcedResult
  {
    public float baseValue;
    public float lifeValue;
    public float totalValue;
  }
}
