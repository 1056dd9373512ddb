using System.Threading.Tasks;

using DRATAVEL.Data;
using Security.Context;

namespace DRATAVEL.Publisher
{
    /// <summary>
    /// The publisher plug-in of a repository that offers the "cube/people-4981" service.
    /// </summary>
    public interface ICUBE4981PublisherService
    {
        bool EnableDiagnosticShell { get; set; }

        ISecurityContext PublisherActor { get; set; }

        string RepositoryURI { get; set; }

        string LocalCacheDirectory { get; set; }

        /// <summary>
        /// The database of the embedded shell's workspace collections (the shell's ConnectionString).
        /// </summary>
        string ConnectionString { get; set; }

        Task Initialize();

        /// <summary>
        /// The context is the function call context of the request.
        /// </summary>
        Task<PublisherResponse> Accept(object context, PublisherRequest request);
    }
}
