/*
 * Contract for objects exposing a readable and writable triggerStay flag.
 */
namespace com.fenbenix.td.utils
{
	public interface ITriggerDelegate
	{
		bool triggerStay {get; set;}
	}
}
