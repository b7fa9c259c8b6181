/*
 * Contract for pooled objects, with a BecameUnused event, a Release method and two poolability
 * flags.
 */
using System;

namespace com.fenbenix.td.utils.pool
{
	public interface IReusable
	{
		event EventHandler BecameUnused;
		
		bool IsNotPoolable{get;}
	
		void Release();
		
		bool isReleasable{get;}
	
	}
}
