/*
 * Reads and writes the system clipboard through the non-public static property
 * GUIUtility.systemCopyBuffer, which is found by reflection on first use and cached in a static
 * field.
 */
using UnityEngine;
using System;
using System.Reflection;

public class ClipboardHelper
{
	private static PropertyInfo m_systemCopyBufferProperty = null;

	private static PropertyInfo GetSystemCopyBufferProperty()
	{
        if( m_systemCopyBufferProperty == null )
        {
            Type T = typeof(GUIUtility);

            m_systemCopyBufferProperty = T.GetProperty( "systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic );

            // Throws instead of returning null, so clipBoard never works with a missing property.
            if( m_systemCopyBufferProperty == null )
            {
                throw new Exception( "Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed" );
            }
        }

		return m_systemCopyBufferProperty;
	}
	
	public static string clipBoard
	{
		get
		{
			PropertyInfo P = GetSystemCopyBufferProperty();

			return (string) P.GetValue(null, null);
		}
		
		set
		{
			PropertyInfo P = GetSystemCopyBufferProperty();
			
			P.SetValue(null, value, null);
		}
	}
}
