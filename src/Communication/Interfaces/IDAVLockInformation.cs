/*
 * Lock data created by a file system, exposing an opaque handle.
 */
namespace Communication.Interfaces
{
    public interface IDAVLockInformation
    {
        object Handle { get; }
    }
}
