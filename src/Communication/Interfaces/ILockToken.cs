/*
 * Identifies a lock by its string key.
 */
namespace Communication.Interfaces
{
    public interface ILockToken
    {
        string Key { get;  }
    }
}
