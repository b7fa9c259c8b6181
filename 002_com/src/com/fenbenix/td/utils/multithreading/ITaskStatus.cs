/*
 * Status handle exposing a task's TaskStates value and a Cancel method.
 */
namespace com.fenbenix.td.utils.multithreading
{
	public interface ITaskStatus
	{
		TaskStates Status{get;}

		void Cancel();
	}
}
