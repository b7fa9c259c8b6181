/*
 * Event data carrying a button name, optional content, and optional edited text. The shorter
 * constructors pass null for the missing values.
 */
using System;

public class ResultEventArgs : System.EventArgs
{
	public ResultEventArgs(string clikedButton) :
		this(clikedButton, null, null)
	{
	}

	public ResultEventArgs(string clikedButton, object content) :
		this(clikedButton, content, null)
	{
	}

	public ResultEventArgs(string clikedButton, object content, string editText)
	{
		ClikedButton = clikedButton;
		Content = content;
		EditText = editText;
	}

	public string ClikedButton { get; private set; }
	public string EditText { get; private set; }
	public object Content { get; private set; }
}
