/*
 * Generic callback taking a single argument of type T, named sender.
 */
namespace com.fenbenix.td.utils.multithreading
{
	public delegate void OnThreadDelegate<T>(T sender);
}
