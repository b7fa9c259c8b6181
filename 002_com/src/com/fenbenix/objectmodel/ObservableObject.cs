/*
 * Raises a property-change event that carries the changed names, and batches them while locks are
 * held. Batched names go into a set, so duplicates collapse, and they come out as one event when
 * the last lock is released. With no subscribers, notifications are dropped rather than recorded.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace com.fenbenix.objectmodel
{
	public class ObservableObject : INotifyPropertiesChanged
	{
		public event PropertiesChangedEventHandler PropertiesChanged;

		private HashSet<string> _changed;
        private int _lockCounter;

		public ObservableObject()
		{
		}

		public virtual void LockNotification()
		{
			_lockCounter++;
		}

		protected virtual void OnUnlockNotification(bool raise)
		{
		}

		/// <summary>
		/// The counter never drops below zero. Example: Lock, Lock, notify A, notify B and A, then
		/// Unlock(true) twice gives one event with A and B after the second unlock. Unlock(false)
		/// at zero discards the collected names.
		/// </summary>
		public void UnlockNotification(bool raise)
		{
			if (_lockCounter > 0)
				_lockCounter--;

			OnUnlockNotification(raise);
			
			if (_lockCounter == 0)
			{
				if (raise && (PropertiesChanged != null))
				{
					if ((_changed != null) && (_changed.Count > 0))
					{
						var args = new PropertiesChangedEventArgs(_changed.ToArray());
						// The set is cleared before raising, so names that a handler notifies
						// during the event start a new batch.
						ClearChanged();
						PropertiesChanged(this, args);
					}
				}
				else
					ClearChanged();
			}
		}

		private void AddToChanged(string[] propertyNames)
		{
			if (_changed == null)
				_changed = new HashSet<string>(propertyNames);
			else if ((propertyNames != null) && (propertyNames.Length > 0))
			{
				foreach(var n in propertyNames)
					_changed.Add(n);
			}
		}

		private void ClearChanged()
		{
			if ((_changed != null) && (_changed.Count > 0))
				_changed.Clear();
		}

		protected virtual void OnNotifyChange(params string[] propertyNames)
		{
			if (PropertiesChanged != null)
			{
				if (_lockCounter > 0)
					AddToChanged(propertyNames);
				else
					PropertiesChanged(this, new PropertiesChangedEventArgs(propertyNames));
			}
		}
	}
}
