/*
 * Loads named preferences once from an XML text asset and serves them as Variable wrappers through
 * a scene singleton. Init parses the file into two dictionaries keyed by preference name, one for
 * data and one for sprite strings, plus arrays of range and per-id entries that are searched in
 * order. Either Awake or the first Instance access can trigger Init, and its guard makes later
 * calls return at once. Lookups return null for unknown keys, except the overload that takes a
 * default.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

using com.fenbenix.td.utils.xml;

public class GlobalPreferences : BaseMediator
{
    public TextAsset preferencesFile;

    private Dictionary<string, Variable> _preferencesDict;
    private Dictionary<string, Variable> _rgSpritesDict;

    private static GlobalPreferences _instance;
    /// <summary>
    /// When accessed before Awake has run, looks for a scene object named "GlobalPreferences" and
    /// initialises it; returns null if no such object exists.
    /// </summary>
    public static GlobalPreferences Instance
    {
        get
        {
            if ( _instance == null )
            {
                GameObject go = GameObject.Find( "GlobalPreferences" );
                if ( go != null )
                {
                    _instance = go.GetComponent<GlobalPreferences>();
                    _instance.Init();
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Start as empty arrays rather than null, so the lookups below still work when the XML has no
    /// such sections.
    /// </summary>
    private RangePreferenceSL[] _rangePreferences = new RangePreferenceSL[0];
    private RGPreferenceSL[] _rgPreferences = new RGPreferenceSL[0];

    public override void Awake()
    {
        _instance = this;

        base.Awake();

        Init();
    }

    private void Init()
    {
        if ( _preferencesDict != null )
            return;

        _preferencesDict = new Dictionary<string, Variable>();
        if ( _rgSpritesDict != null )
            return;

        _rgSpritesDict = new Dictionary<string, Variable>();

        // A preference name that appears twice throws from Dictionary.Add.
        PreferencesSL pref = SerializeUtility.XmlStr2Obj<PreferencesSL>( preferencesFile.text );
        foreach ( PreferenceSL p in pref.preferences )
        {
            _preferencesDict.Add( p.name, new Variable( p.data ) );
            _rgSpritesDict.Add( p.name, new Variable( p.sprite ) );
        }

        if ( pref.rangePreferences != null )
            _rangePreferences = pref.rangePreferences;

        if ( pref.rgPreferences != null )
            _rgPreferences = pref.rgPreferences;
    }

    public Variable GetValue( string key )
    {
        Variable value = null;
        _preferencesDict.TryGetValue( key, out value );

        return value;
    }

    public Variable GetValue( string key, string defaultValue )
    {
        Variable value;
        if ( !_preferencesDict.TryGetValue( key, out value ) )
            value = new Variable( defaultValue );

        return value;
    }

    public Variable GetRGSprite( string key )
    {
        Variable value = null;
        _rgSpritesDict.TryGetValue( key, out value );

        return value;
    }

    public Variable GetFirstRangeValue( string key, float fValue )
    {
        // Both bounds are inclusive and the first match in file order wins: with ranges 0 to 10
        // and then 10 to 20, a value of 10 returns the first range's data.
        RangePreferenceSL rp = _rangePreferences.FirstOrDefault(
            delegate( RangePreferenceSL a ) { return ( a.name == key && a.from <= fValue && a.to >= fValue ); } );

        return rp != null ? new Variable( rp.data ) : null;
    }

    public Variable GetRGPrice4Btn( string key, int id )
    {
        RGPreferenceSL rgp = _rgPreferences.FirstOrDefault(
            delegate( RGPreferenceSL a ) { return ( a.name == key && a.id == id ); } );

        return rgp != null ? new Variable( rgp.data ) : null;
    }

    public string GetVersion()
    {
        return string.Format( "{0}", GetValue( "buildVersion" ) );
    }

    public int GetIntVersion()
    {
        // Needs a buildVersion entry whose dot-separated parts all parse as integers; the parts
        // are summed, so "1.2.10" gives 13.
        string[] part = GetValue( "buildVersion" ).ToString().Split( '.' );
        int res = 0;
        for ( int i = 0; i < part.Length; i++ )
            res += int.Parse( part[i] );

        return res;
    }

    void OnDestroy()
    {
        _instance = null;
    }
}
