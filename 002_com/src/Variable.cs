/*
 * Wraps a preference string and converts it on demand to int, float or bool, caching the last
 * converted value; a string that fails to parse becomes 0, 0 or false.
 */
using UnityEngine;

public class Variable
{
    private string _data;
    private object _cache;

    public Variable( string data )
    {
        _data = data;
    }

    public override string ToString()
    {
        // Clears the cache, so the next typed call parses again.
        _cache = null;
        return _data;
    }

    public int ToInt()
    {
        // A cached value of another type is replaced, so alternating between conversions reparses
        // each time.
        if ( _cache == null || !( _cache is int ) )
        {
            int toCache = 0;
            int.TryParse( _data, out toCache );

            _cache = toCache;
        }

        return ( int )_cache;
    }

    public float ToFloat()
    {
        if ( _cache == null || !( _cache is float ) )
        {
            float toCache = 0f;
            float.TryParse( _data, out toCache );

            _cache = toCache;
        }

        return ( float )_cache;
    }

    public bool ToBool()
    {
        if ( _cache == null || !( _cache is bool ) )
        {
            bool toCache = false;
            bool.TryParse( _data, out toCache );

            _cache = toCache;
        }

        return ( bool )_cache;
    }
}
