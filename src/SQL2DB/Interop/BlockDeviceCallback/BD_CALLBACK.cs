using System;
using System.Runtime.InteropServices;

using SQL2DB.Diagnostics;

namespace SQL2DB.Interop.BlockDeviceCallback;

/// <summary>
/// What the engine library asks of a block device callback.
/// </summary>
public enum BD_CALLBACK_ACTION
{
	BDCS_STATUS = 0,
	BDCS_DEVICE_OPEN,
	BDCS_DEVICE_CLOSE,
	BDCS_DEVICE_READ,
	BDCS_DEVICE_WRITE,
}

/// <summary>
/// Opens or closes a device file; an open returns the file's handle number and size.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate DB_STATUS BD_CALLBACK_SETUP(BD_CALLBACK_ACTION action, [MarshalAs(UnmanagedType.LPStr)] string filename, int characteristic, ref int handle, ref long filesize);

/// <summary>
/// Reads or writes length bytes of a device file at lba, from or into the engine's buffer.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate DB_STATUS BD_CALLBACK_IO(BD_CALLBACK_ACTION action, int handle, long lba, IntPtr buffer, int length);
