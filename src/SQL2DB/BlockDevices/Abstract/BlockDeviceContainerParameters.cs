namespace SQL2DB.BlockDevices.Abstract;

/// <summary>
/// What a folder is mapped with: the block device driver (null for a plain folder), the folder
/// and the protection of a new container.
/// </summary>
public class BlockDeviceContainerParameters
{
	public string BlockDeviceDriver;
	public string FilesDirectory;
	public ProtectionParameters Protection;
}
