/*
 * Factory contract that produces a T, either from one object argument or from none.
 */
namespace com.fenbenix.td.utils.pool
{
	public interface ICreation<T>
	{
		T Create(object arg);
		T Create();
	}
}
