using System.Threading.Tasks;

namespace DRATAVEL.Network
{
    /// <summary>
    /// Resolves a repository host name to its endpoints from published manifests; registered
    /// with CubeRepositoryFinder.RegisterManifestProvider.
    /// </summary>
    public interface IManifestProvider
    {
        Task<string[]> ResolveEndpoints(string hostname);
    }
}
