namespace com.fenbenix.td.core
{
	using System.Collections.Generic;

	/// <summary>
	/// Keeps listeners ordered by descending priority, so a higher priority hears an event first;
	/// listeners with equal priority keep the order they were added in.
	/// </summary>
	public class Observer 
    {
		
		public IEnumerable<IListener> Listeners { get { return _listeners; } }

		private LinkedList<IListener> _listeners; 

        public Observer() 
        {
			_listeners = new LinkedList<IListener>();
			IsReadyToListen = true;
		}
		
		public void AddListener ( IListener listener)
		{
			if( _listeners.Count == 0 )
			{
				_listeners.AddLast( listener);				
			}
			else
			{
				LinkedListNode<IListener> it = _listeners.First;			
				while ( it != null )
				{		
					// Inserting before the first strictly lower priority puts a new listener
					// after existing equal ones.
					if( it.Value.priority < listener.priority) break;
					it = it.Next;
				}
				if( it != null )
					_listeners.AddBefore(it, listener);
				else
					_listeners.AddLast( listener);				
			}
        
		}

		/// <summary>
		/// Removes only the first listener whose listenerObject matches the handler, compared by
		/// reference.
		/// </summary>
		public void RemoveListener ( object handler)
		{
			if( _listeners.Count == 0 )
				return;
			LinkedListNode<IListener> it = _listeners.First;			
			while ( it != null )
			{
				if( it.Value.listenerObject == handler) break;			
				it = it.Next;
			}
			if( it != null )
				_listeners.Remove(it);		
		}

		public IListener GetListener( object handler)
		{
			foreach( IListener l in _listeners)
			{
				if(l.listenerObject == handler)
					return l;
			}
			return null;
		}

		/// <summary>
		/// Stops at the first listener that returns false and returns false. When listening is off
		/// or the list is empty, the result is true.
		/// </summary>
		public bool InvokeOnListeners (string MethodName, params object[] arguments)
		{
			bool res = true;
			if( !IsReadyToListen )
				return res;
			foreach( IListener l in _listeners)
			{
				res = l.OnPropogateEvent( MethodName, arguments );
				if(!res)
					return res;
			}
			return res;
		}

		public bool IsReadyToListen { get; set; }    
	}
}
