/*
 * Holds a named array of GameEntitySL records read from XML, with the root's name attribute and
 * one record per item element under data. It offers linear lookups over them by name, or by groups
 * and tier together.
 */
using System;
using System.Linq;
using JsonFx.Json;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.core;
using com.fenbenix.td.prerequisits;
using UnityEngine;
using System.Xml.Serialization;

[Serializable]
public class GameEntitiesSL
{
    [XmlAttribute("name")]
	public string name;

	[XmlArray("data")]
	[XmlArrayItem(typeof (GameEntitySL), ElementName = "item")]
	public GameEntitySL[] gameEntities;

    /// <summary>
    /// Scans from the last element to the first. When several records share a name, the one latest
    /// in the array is returned. Returns null when nothing matches.
    /// </summary>
    public GameEntitySL GetEntityWithName(string name)
    {
        for (int i = gameEntities.Count() - 1; i >= 0; i--)
        {
            if (gameEntities[i].name == name)
            {
                return gameEntities[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Both groups and tier must match, and the scan also runs backwards, so the last matching
    /// record wins.
    /// </summary>
    public GameEntitySL GetEntityWithGroupsAndTier(string groups, int tier)
    {
        for (int i = gameEntities.Count() - 1; i >= 0; i--)
        {
            if (gameEntities[i].groups == groups && gameEntities[i].tier == tier)
            {
                return gameEntities[i];
            }
        }

        return null;
    }
}
