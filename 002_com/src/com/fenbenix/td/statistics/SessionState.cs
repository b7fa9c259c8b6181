/*
 * Collects the statistics of one level session and packs them into a SessionAction. These cover
 * play time, remaining prime, life and sell pool, tower and magic card usage, and kills and damage
 * against creeps and totems. Card usage entries are created up front from the cards given to the
 * constructor, so events for any other card key are ignored. Killing entries, by contrast, are
 * created on the first event for any key. Play time accumulates over Pause/Resume intervals
 * measured in real time. Over records the final state and freezes the object, after which every
 * recording method returns immediately.
 */
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

namespace com.fenbenix.td.statistics
{
    public class SessionState
    {
        public string LevelKey { get; private set; }
        public GameModes Mode { get; private set; }
        public GameStates Result { get; private set; }
        

        private float _timer;
        private bool _isOver;
        private float _leftPrime;
        private float _leftLife;
        private float _duration;
        private float _sellPool;
        private int _provocations;

        private Dictionary<string, TowerCardUsage> _towers;
        private Dictionary<string, MagicCardUsage> _magic;
        private Dictionary<string, Killing> _creepKillings;
        private Dictionary<string, Killing> _totemKillings;

        public SessionState(LevelStatistic ls, float startPrime, float startLife, Card[] towerCards, Card[] magicCards)
        {
            LevelKey = ls.LevelKey;
            Mode = ls.Mode;
            Result = GameStates.Play;
            // ToDictionary throws ArgumentException if two cards share a key; the key's ToString
            // text is what callers must pass to the recording methods.
            _towers = towerCards.ToDictionary(c => c.Key.ToString(), c => new TowerCardUsage { CardId = c.Id, CardKey = c.Key });
            _magic = magicCards.ToDictionary(c => c.Key.ToString(), c => new MagicCardUsage { CardId = c.Id, CardKey = c.Key });
            _creepKillings = new Dictionary<string, Killing>();
            _totemKillings = new Dictionary<string, Killing>();

            // The clock starts at construction, so the session counts as running until the first
            // Pause.
            _timer = Time.realtimeSinceStartup;
        }

        private TowerCardUsage GetTowerCardUsage(string key)
        {
            TowerCardUsage tu;
            if (_towers.TryGetValue(key, out tu))
            {
                return tu;
            }

            return null;
        }

        private MagicCardUsage GetMagicCardUsage(string key)
        {
            MagicCardUsage mu;
            if (_magic.TryGetValue(key, out mu))
            {
                return mu;
            }

            return null;
        }

        /// <summary>
        /// Unlike the card lookups, this never returns null: a missing key gets a new zeroed
        /// Killing with Target set to the key, stored for later events.
        /// </summary>
        private Killing GetKilling(string key, Dictionary<string, Killing> dict)
        {
            Killing killing;
            if (!dict.TryGetValue(key, out killing))
            {
                killing = new Killing { Target = key };
                dict.Add(key, killing);
            }

            return killing;
        }

        public void Pause(float prime, float life, float sellPool)
        {
            if (_isOver)
                return;

            _leftPrime = prime;
            _leftLife = life;
            // The sell pool is kept as an absolute value, so -40 is stored as 40.
            _sellPool = Mathf.Abs(sellPool);
            // Adds the real seconds since the last Resume or construction, truncated to whole
            // seconds; for example, timer 10.0 and now 25.7 adds 15.
            _duration += (int)(Time.realtimeSinceStartup - _timer);
        }

        public void Resume()
        {
            if (_isOver)
                return;

            _timer = Time.realtimeSinceStartup;
        }

        public void BuildTower(string key)
        {
            if (_isOver)
                return;

            var tu = GetTowerCardUsage(key);
            if (tu != null)
                tu.Builds++;
        }

        public void UpgradeTower(string key, int upLevel)
        {
            if (_isOver)
                return;

            var tu = GetTowerCardUsage(key);
            if (tu != null)
            {
                // Only upgrade levels 1 and 2 are counted; any other level is ignored.
                if (upLevel == 1)
                    tu.Up1Count++;
                else if (upLevel == 2)
                    tu.Up2Count++;
            }
        }

        public void SellTower(string key)
        {
            if (_isOver)
                return;

            var tu = GetTowerCardUsage(key);
            if (tu != null)
                tu.Sales++;
        }

        public void TowerDamage(string key, float damage)
        {
            if (_isOver)
                return;

            var tu = GetTowerCardUsage(key);
            if (tu != null)
                tu.Damage += Mathf.Abs(damage * 10f);
        }

        public void ApplyMagic(string key)
        {
            if (_isOver)
                return;

            var mu = GetMagicCardUsage(key);
            if (mu != null)
                mu.Uses++;
        }

        public void MagicDamage(string key, float damage)
        {
            if (_isOver)
                return;

            var mu = GetMagicCardUsage(key);
            if (mu != null)
                mu.Damage += Mathf.Abs(damage * 10f);
        }

        public void CreepKilled(string key)
        {
            if (_isOver)
                return;

            var killing = GetKilling(key, _creepKillings);
            killing.Kills++;
        }

        public void CreepDamage(string key, float damage)
        {
            if (_isOver)
                return;

            var killing = GetKilling(key, _creepKillings);
            // Creep and totem damage is also scaled by 10, but it keeps its sign, unlike tower and
            // magic damage.
            killing.Damage += damage * 10f;
        }

        public void TotemDamage(string key, float damage)
        {
            if (_isOver)
                return;

            var killing = GetKilling(key, _totemKillings);
            killing.Damage += damage * 10f;
        }

        public void TotemKilled(string key)
        {
            if (_isOver)
                return;

            var killing = GetKilling(key, _totemKillings);
            killing.Kills++;
        }

        public void Provocation()
        {
            if (_isOver)
                return;

            _provocations++;
        }

        public void Over(GameStates result, float prime, float life, float sellPool)
        {
            if (_isOver)
                return;

            _leftPrime = prime;
            _leftLife = life;
            _sellPool = Mathf.Abs(sellPool);
            // Uses the same accounting as Pause; Result then replaces the initial Play state, and
            // _isOver blocks every later call.
            _duration += (int)(Time.realtimeSinceStartup - _timer);

            Result = result;
            _isOver = true;
        }

        public SessionAction CreateSessionAction()
        {
            // Life, prime and sell pool are truncated to int, and every usage and killing entry is
            // cloned, so later changes to this object do not reach the action.
            var action = new com.fenbenix.td.transaction.SessionAction
            {
                LevelKey = LevelKey,
                Mode = Mode,
                Result = Result,
                Duration = _duration,
                Life = (int)_leftLife,
                Prime = (int)_leftPrime,
                SellPool = (int)_sellPool,
                Provocations = _provocations,

                Towers = _towers.Values.Select(tu => tu.Clone() as TowerCardUsage).ToArray(),
                Magic = _magic.Values.Select(mu => mu.Clone() as MagicCardUsage).ToArray(),
                Creeps = _creepKillings.Values.Select(k => k.Clone() as Killing).ToArray(),
                Totems = _totemKillings.Values.Select(k => k.Clone() as Killing).ToArray()
            };

            return action;
        }
    }
}
