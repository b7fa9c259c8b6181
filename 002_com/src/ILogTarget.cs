/// <summary>
/// Receives the lines that LoggerInstance writes (the log panel shows them).
/// </summary>
public interface ILogTarget
{
	void Append(string message);
}
