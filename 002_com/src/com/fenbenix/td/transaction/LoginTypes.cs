/*
 * Login sources, valued 0 to 3 in declaration order, starting with Editor.
 */
namespace com.fenbenix.td.transaction
{
	public enum LoginTypes
	{
		Editor,
		Steam,
		Facebook,
		PrimeWorld
	}
}
