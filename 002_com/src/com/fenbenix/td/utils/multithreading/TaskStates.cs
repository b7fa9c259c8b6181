/*
 * Task states with fixed values running from None, 0, through Cancel, 5.
 */
namespace com.fenbenix.td.utils.multithreading
{
	public enum TaskStates
	{
		None = 0,
		ToDo = 1,
		Doing = 2,
		Done = 3,
		Complete = 4,
		Cancel = 5,
	}
	
}
