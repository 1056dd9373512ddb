using System;

namespace SQL2DB.Diagnostics;

/// <summary>
/// A failure that carries the status reported for it.
/// </summary>
public class StatusException : Exception
{
	public StatusException(DB_STATUS status, string message) : base(message)
	{
		Status = status;
	}

	public DB_STATUS Status { get; }
}
