using System;

namespace SQL2DB;

/// <summary>
/// Checks of conditions the code relies on; a failed check throws.
/// </summary>
public static class RuntimeChecking
{
	public static void Check(bool condition, string message = null)
	{
		if (!condition)
		{
			throw new InvalidOperationException(message ?? "E4193-30: runtime check failed.");
		}
	}
}
