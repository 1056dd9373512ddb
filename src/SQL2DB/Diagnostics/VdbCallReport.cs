using System;
using System.Data;
using System.Diagnostics;

namespace SQL2DB.Diagnostics;

/// <summary>
/// Times one command call from its creation until Completed, and keeps its failure, if any.
/// </summary>
public class VdbCallReport
{
	public VdbCallReport(CommandType type, string text)
	{
		CommandType = type;
		CommandText = text;
		Watch = Stopwatch.StartNew();
	}

	public CommandType CommandType { get; }

	public string CommandText { get; }

	public Stopwatch Watch { get; }

	public Exception Error { get; private set; }

	public void Completed(Exception error)
	{
		Watch.Stop();
		Error = error;
	}
}
