/*
 * Exposes a repository server's running state and its location string.
 */
namespace DRATAVEL.Network.Abstract
{
    public interface ICubeRepositoryServer
    {
        bool IsRunning { get; }
        
        string Location { get;  }
    }
}
