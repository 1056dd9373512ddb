using System;
using System.Runtime.InteropServices;

namespace SQL2DB.Interop;

/// <summary>
/// Entry points of the engine library's virtual machine (LIBDB.DLL, on Unix libdb.so; not in
/// this repository, see LibraryInstaller).
/// </summary>
public static class VirtualMachine
{
	[DllImport("libdb", CallingConvention = CallingConvention.Cdecl)]
	public static extern int VdbOpen(out IntPtr vm);

	[DllImport("libdb", CallingConvention = CallingConvention.Cdecl)]
	public static extern int VdbClose(IntPtr vm);
}
