using System;
using System.Runtime.InteropServices;

namespace SQL2DB.Interop;

/// <summary>
/// Hands the engine library the managed block device callbacks it calls for device files.
/// </summary>
public static class BlockDeviceConfiguration
{
	[DllImport("libdb", CallingConvention = CallingConvention.Cdecl)]
	public static extern void BdCSharpSetCallback(IntPtr setup, IntPtr io);
}
