using System;

namespace SQL2DB.Diagnostics;

/// <summary>
/// A procedure parameter without default value got no argument.
/// </summary>
public class ParameterRequiredException : ArgumentException
{
	public ParameterRequiredException(string message) : base(message)
	{
	}
}
