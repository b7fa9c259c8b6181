/*
 * Log levels numbered ALL = 0, INFO 1, DEBUG 2, WARNING 3 and ERROR 4.
 */
namespace com.fenbenix.td.logger
{	
	public enum TraceLevels 
	{
        ALL = 0,
		INFO,
		DEBUG,
		WARNING,
		ERROR
	}
}
