namespace SQL2DB.BlockDevices.Abstract;

/// <summary>
/// Characteristic of a device file, as the engine library passes it on open: DATA files are kept
/// in the container, TEMP files in memory only.
/// </summary>
public enum DeviceKind
{
	DATA = 0,
	TEMP = 1,
}
