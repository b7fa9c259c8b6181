using System;

namespace com.fenbenix.td.utils.pool
{
	/// <summary>
	/// Creation through a functor. Create() hands the functor a null argument.
	/// </summary>
	public class DefaultCreator<T> : ICreation<T>
	{
		private readonly Func<object, T> _creator;

		public DefaultCreator(Func<object, T> creator)
		{
			_creator = creator;
		}

		public T Create(object arg)
		{
			return null != _creator ? _creator(arg) : default(T);
		}

		public T Create()
		{
			return Create(null);
		}
	}
}
