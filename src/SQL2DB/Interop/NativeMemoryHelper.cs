using System;
using System.Runtime.InteropServices;

namespace SQL2DB.Interop;

/// <summary>
/// Helpers for memory the engine library hands in.
/// </summary>
public static class NativeMemoryHelper
{
	private static readonly byte[] _zeros = new byte[4096];

	public static void VdbMemoryZero(IntPtr memory, int count)
	{
		for (int done = 0; done < count; done += _zeros.Length)
		{
			Marshal.Copy(_zeros, 0, memory + done, Math.Min(_zeros.Length, count - done));
		}
	}
}
