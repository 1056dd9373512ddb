/*
 * Creates a file system binding and returns it as an untyped object.
 */
namespace Communication.Interfaces.DAV
{
	public interface IDAVFileSystemBindingFactory
	{
		object Create();
	}
}
