using System.Threading.Tasks;

namespace DORLERIA.Shell
{
    using DORLERIA.Shell.Data;

    /// <summary>
    /// Defines the backend mapping that is assigned to and serves the local namespace filesystem.
    /// </summary>
    public interface IDriveMappingProvider
    {
        string Name { get; }

        /// <summary>
        /// The returned object is opaque and must be passed back to Disconnect of the same
        /// provider.
        /// </summary>
        Task<object> Connect(IWorkspace workspace, DriveMappingParameters parameters);

        Task Disconnect(object handle);
    }
}
