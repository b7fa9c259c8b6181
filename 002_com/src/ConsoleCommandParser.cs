/*
 * Splits a console command on spaces and checks its first word, and logs a warning for any command
 * that no branch marks as parsed. ShowHelp writes a grouped list of command texts to the logger,
 * and LogPanel calls it at start.
 */
using com.fenbenix.td.logger;

public static class ConsoleCommandParser
{
	private static char[] delimiterChars = {' '};
	
	public static void Parse(string command)
	{
		bool isParsed = false;
		
		// Splitting an empty string still yields one empty element, so index 0 always exists.
		string[] splitedString = command.Split(delimiterChars);
		
		if(splitedString[0] == "goto")
		{
			
		}

		
		if(!isParsed)
			LoggerInstance.LogWarning("Command not supported");
	}

	public static void ShowHelp()
	{
		LoggerInstance.LogInfo("---------- console help -------------");
		
		LoggerInstance.LogInfo(" --- goto commands: --- ");
		LoggerInstance.LogInfo("goto score");
		LoggerInstance.LogInfo("goto back");
		LoggerInstance.LogInfo("goto facebook");

		LoggerInstance.LogInfo(" --- clear commands: --- ");
		LoggerInstance.LogInfo("clear progress");
		LoggerInstance.LogInfo("clear all");
		
		LoggerInstance.LogInfo(" --- show commands: --- ");
		LoggerInstance.LogInfo("show stats");

		LoggerInstance.LogInfo(" --- unlock commands: --- ");
		LoggerInstance.LogInfo("unlock level #");

		LoggerInstance.LogInfo("------------------------------------------");
	}
}
