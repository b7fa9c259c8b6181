/*
 * Contract with two parameterless methods, RunInBackground and OnThreadResponse, both returning
 * nothing.
 */
namespace com.fenbenix.td.utils.multithreading
{
	public interface IThreadable
	{
		void RunInBackground();
		void OnThreadResponse();
	}
}
