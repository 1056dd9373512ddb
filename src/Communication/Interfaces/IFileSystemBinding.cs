namespace Communication.Interfaces
{
	/// <summary>
	/// Marks an object that binds a server to a file system.
	/// </summary>
	public interface IFileSystemBinding
	{
	}
}
