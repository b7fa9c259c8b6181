/*
 * Data for a level's waves as read through XML attributes and elements, plus the runtime counters
 * for one running wave. Waves holds the stage timers, the numbered ways built from tile-to-tile
 * path legs, the ordered wave list and the repeat settings. Each wave names an enemy type, its
 * spawn timing and counts, and can carry its own way and nested included waves. The Clone methods
 * copy arrays through CloneUtils.CloneArray while keeping some references shared. WaveState wraps
 * one wave and a way, tracks spawned, killed and timing values, and resets its spawn counters
 * through Refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.towers;
using com.fenbenix.td.map;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.utils;
using JsonFx.Json;

namespace com.fenbenix.td.entities.enemies
{
	[Serializable]
	public class Waves : ICloneable
	{
		[XmlAttribute("name")]
		public string name;
		[XmlAttribute("wavesCount")]
		public int wavesCount;
	    /// <summary>
	    /// Has no Xml attribute, so the XML serializer reads it as an element under its field name.
	    /// </summary>
	    public RepeatSettings repeatSettings;
		[XmlArrayItem(typeof(StageSL), ElementName="stage")]
		[XmlArray("timers")]
		public StageSL[] timers;
		[XmlArrayItem(typeof(WaySL), ElementName="way")]
		[XmlArray("ways")]
		public WaySL[] ways;
		[XmlArray("data")]
		[XmlArrayItem(typeof(Wave), ElementName="wave")]
		public Wave[] OrderedWaves;

		public Waves()
		{
			// A fresh instance has an empty wave array and an empty name; timers, ways and
			// repeatSettings stay null until they are filled.
			OrderedWaves = new Wave[0];
			name = string.Empty;
		}		
		
		/// <summary>
		/// A linear scan that returns the first way whose index matches, or null when none does;
		/// later ways with the same index are never returned.
		/// </summary>
		public WaySL GetWayWithIndex (int index)
		{
			foreach (WaySL way in ways)
			{
				if (way.index == index)
				{
					return way;
				}
			}
			
			return null;
		}


	    /// <summary>
	    /// repeatSettings is shared by reference between the original and the clone.
	    /// </summary>
	    public object Clone()
	    {
	        Waves llClone = new Waves();
	        llClone.name = name;
            llClone.wavesCount = wavesCount;
	        llClone.repeatSettings = repeatSettings;
	        llClone.timers = CloneUtils.CloneArray(timers);
	        llClone.ways = CloneUtils.CloneArray(ways);
	        llClone.OrderedWaves = CloneUtils.CloneArray(OrderedWaves);
	        return llClone;
	    }
	}
	
	[Serializable]
	public class StageSL : ICloneable
	{
		[XmlAttribute("type")]
		public StageType type;
		
		[XmlAttribute("prime")]
		public int prime;

		[XmlAttribute("time")]
		public float time;

		[XmlArray("indexes")]
		[XmlArrayItem(typeof(WaveIndexSL), ElementName="wave_index")]
		public WaveIndexSL[] waveIndexes;
		
		/// <summary>
		/// These runtime-only fields are excluded from both XML and Json serialization, yet Clone
		/// still copies them.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public int stageIndex;
		[XmlIgnore]
		[JsonIgnore]
		public float startTime;
		[XmlIgnore]
		[JsonIgnore]
		public float endTime;

        #region ICloneable Members

	    public object Clone()
	    {
	        StageSL llClone = new StageSL();
            llClone.type = type;
	        llClone.prime = prime;
            llClone.time = time;
            
            llClone.waveIndexes = CloneUtils.CloneArray(waveIndexes);

            llClone.stageIndex = stageIndex;
            llClone.startTime = startTime;
            llClone.endTime = endTime;

            return llClone;
	    }

        #endregion
    }
	
	[Serializable]
	public class WaveIndexSL : ICloneable
	{
		[XmlAttribute("index")]
		public int index;

        #region ICloneable Members

	    public object Clone()
	    {
	        WaveIndexSL llClone = new WaveIndexSL();
            llClone.index = index;

	        return llClone;
	    }

        #endregion
    }
		
	[Serializable]
	public class WaySL : ICloneable
	{
		[XmlAttribute("index")]
		public int index;
		[XmlArray("graphpaths")]
		[XmlArrayItem(typeof(PathSL), ElementName="graphpath")]
		public PathSL[] OrderedPaths;

        #region ICloneable Members

	    public object Clone()
	    {
	        WaySL llClone = new WaySL();
            llClone.index = index;
            llClone.OrderedPaths = CloneUtils.CloneArray(OrderedPaths);

            return llClone;
	    }

        #endregion
    }
	
	[Serializable]
	public class Wave : ICloneable
	{
		[XmlAttribute("number")]
		public int _number;
		[XmlAttribute("enemyType")]
		public string enemyType;
		[XmlAttribute("icon")]
		public string icon;
		[XmlAttribute("spawnTimer")]
		public float spawnTimer;
		[XmlAttribute("count")]
		public int count;
		[XmlAttribute("swarmCount")]
		public int swarmCount;
		[XmlAttribute("waveDelay")]
		public float waveDelay;
		
		[XmlElement(typeof(WaySL), ElementName="way")]
		public WaySL way;
		[XmlElement(typeof(SettingSL), ElementName="setting")]
		public SettingSL setting;
		[XmlArray("include")]
	    [XmlArrayItem(typeof(Wave), ElementName = "wave")]
		public Wave[] includedWaves;

		[XmlIgnore]
		public GameEntitySL waveCreep;
		[XmlIgnore]
		public AbilitySL waveAbility;

		/// <summary>
		/// Counts the main wave only: count times waveCreep.creepReward, so count 12 with a reward
		/// of 5 gives 60. Included waves are not added, and waveCreep is not serialized, so it must
		/// be set before this is read.
		/// </summary>
		public float RewardGold
		{
			get
			{
				return count * waveCreep.creepReward;
			}
		}

        #region ICloneable Members

        public object Clone()
        {
            Wave llClone = new Wave();
            llClone._number = _number;
            llClone.enemyType = enemyType;
            llClone.icon = icon;
            llClone.spawnTimer = spawnTimer;
            llClone.count = count;
            llClone.swarmCount = swarmCount;
            llClone.waveDelay = waveDelay;
            // The way is cloned when present, while setting is shared by reference with the
            // original.
            llClone.way = (way != null) ? (WaySL)way.Clone() : null;
            llClone.setting = setting;
            llClone.includedWaves = CloneUtils.CloneArray(includedWaves);
            
	        return llClone;
        }

        #endregion
    }
	
	
	[Serializable]
	public class PathSL : ICloneable
	{
		[XmlAttribute("fromTile")]
		public string fromTile;
		[XmlAttribute("toTile")]
		public string toTile;
		/// <summary>
		/// index is excluded from binary, XML and Json serialization, but Clone and ToString still
		/// use it.
		/// </summary>
		[NonSerialized]		
		[XmlIgnore]
		[JsonIgnore]
		public int index;
		
		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create instances.
		/// </summary>
		public PathSL(){}
		public PathSL(string startTile, string endTile)
		{
			fromTile = startTile;
			toTile = endTile;
		}

        #region ICloneable Members

	    public object Clone()
	    {
	        PathSL llClone = new PathSL();
            llClone.fromTile = fromTile;
            llClone.toTile = toTile;

            llClone.index = index;

	        return llClone;
	    }

        #endregion
		
		public override string ToString ()
		{
			return string.Format ("[fromTile = {0}, toTile = {1}, index = {2}]", fromTile, toTile, index);
		}
    }
	
	/// <summary>
	/// Holds a path between two nodes of waypoint type T, with the list of nodes found and a
	/// status; the color defaults to black.
	/// </summary>
	public class Path<T> where T : IWaypoint
	{
		public Node<T> fromNode;
		public Node<T> toNode;
		
		public List<Node<T>> foundedPath;
		public PathStatuses status;
		
		public Color pathColor = Color.black;
	}
	
		
	/// <summary>
	/// Start and end wave indexes, a repeat count and health growth values for repeating waves.
	/// </summary>
	public class RepeatSettings
    {
        [XmlAttribute("startWaveIndex")]
        public int startWaveIndex;
        [XmlAttribute("endWaveIndex")]
        public int endWaveIndex;
        [XmlAttribute("repeatsCount")]
        public int repeatsCount;
        [XmlAttribute("healthIncPercent")]
        public float healthIncPercent;
        [XmlAttribute("healthIncPeriod")]
        public int healthIncPeriod;
    }

	/// <summary>
	/// Mutable runtime counters for one wave; the Wave and WaySL it wraps are fixed at
	/// construction.
	/// </summary>
	public class WaveState
	{
	    public string key;
		public int enemySpawnTileIndex;
		public int spawnedEnemies;
        public int[] spawnedIncludedEnemies;
		public int killedCount;
		
		public float nextSpawnTime;
        public float[] nextIncludedSpawnTime;
		public float spawningTime;

		public bool isRunning;
		public int waveIndex;
		public float healthIncPercent;

		public float playTimeWhenSpawn;
		public int totalCreepsCount;

		public WaveState(Wave wave, WaySL way)
		{
			Wave = wave;
			Way = way;
			// Refresh runs at once, so the totals and per-included-wave arrays exist before first
			// use.
			Refresh();
		}

		public Wave Wave { get; private set; }
		public WaySL Way { get; private set; }

		/// <summary>
		/// Resets the running flag and spawn counters, but leaves killedCount, the spawn times and
		/// waveIndex as they are. Example: count 10 with included waves of 4 and 6 gives
		/// totalCreepsCount 20 and two-element arrays.
		/// </summary>
		public void Refresh()
		{
		    isRunning = false;
		    spawnedEnemies = 0;
            // A null includedWaves is replaced on the Wave object itself, so the change is visible
            // to every holder of that wave.
            if ( Wave.includedWaves == null )
                Wave.includedWaves = new Wave[0];
            totalCreepsCount = Wave.count;
            foreach (Wave includedWave in Wave.includedWaves)
            {
                totalCreepsCount += includedWave.count;
            }
		    spawnedIncludedEnemies = new int[Wave.includedWaves.Length];
            nextIncludedSpawnTime = new float[Wave.includedWaves.Length];
            for (int i = 0; i < Wave.includedWaves.Length; i++)
		    {
		        spawnedIncludedEnemies[i] = 0;
                nextIncludedSpawnTime[i] = 0;
		    }
		}
	}
}
