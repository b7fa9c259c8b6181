/*
 * Handles one ServerAction and returns its result as an untyped object.
 */
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
	public interface IActionProcessor
	{
		object Process(ServerAction action);
	}
}
