using System;
using System.Collections.Generic;

namespace com.fenbenix.td.utils.pool
{
	/// <summary>
	/// A pool of IReusable objects: while an object is busy the pool listens to its BecameUnused
	/// (so isReleasable is true), and takes it back when it is raised. An object marked
	/// IsNotPoolable is dropped from the pool instead.
	/// </summary>
	public class ReusableObjectPool<T> : ObjectPool<T>
		where T : IReusable
	{
		public ReusableObjectPool(ICreation<T> creator)
			: base(creator)
		{
		}

		public ReusableObjectPool(ICreation<T> creator, IEnumerable<T> source)
			: base(creator, source)
		{
		}

		protected override void TakeObject(T obj)
		{
			base.TakeObject(obj);
			obj.BecameUnused -= OnBecameUnused;
			obj.BecameUnused += OnBecameUnused;
		}

		public override void ReleaseObject(T obj)
		{
			if (null == obj)
				return;

			obj.BecameUnused -= OnBecameUnused;
			if (obj.IsNotPoolable)
				_busy.Remove(obj);
			else
				base.ReleaseObject(obj);
		}

		public override void Clear()
		{
			foreach (T obj in _busy)
			{
				if (!IsDead(obj))
					obj.BecameUnused -= OnBecameUnused;
			}
			base.Clear();
		}

		private void OnBecameUnused(object sender, EventArgs e)
		{
			if (sender is T)
				ReleaseObject((T)sender);
		}
	}
}
