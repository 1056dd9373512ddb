using System.Collections.Generic;

namespace Cube.Interface
{
    /// <summary>
    /// Reports session establishment between application and CUBE agent.
    /// </summary>
    public class SessionBindingStatus
    {
        /// <summary>
        /// Gets or sets carrier specific identity of session binding.
        /// </summary>
        public byte[] ID;

        /// <summary>
        /// Gets or sets number of anchor keys known in binding.
        /// </summary>
        public long KeyCount;

        /// <summary>
        /// Gets or sets contingent uniform resource identifier of session binding.
        /// </summary>
        public string URI;
    }

    /// <summary>
    /// Reports status for local Cube implementation.
    /// </summary>
    public class SessionStatus
    {
        /// <summary>
        /// Gets or sets session token of local affiliate storage agent.
        /// </summary>
        public byte[] StorageID;

        /// <summary>
        /// Gets or sets name of security principal authenticated by CUBE agent.
        /// </summary>
        public string AuthenticatedName;

        /// <summary>
        /// Gets or sets contingent Cube implementation description.
        /// </summary>
        public string Implementation;

        /// <summary>
        /// Gets or sets contingent cluster agent uniform resource identifier.
        /// </summary>
        public string URI;

        /// <summary>
        /// Gets or sets parent session status, if available.
        /// </summary>
        public SessionStatus Parent;

        /// <summary>
        /// Gets or sets links to membership clusters associated with contingent.
        /// </summary>
        public List<SessionBindingStatus> Bindings;

        /// <summary>
        /// Gets or sets contingent cluster manifest data.
        /// </summary>
        public byte[] ContingentManifest;

        /// <summary>
        /// Gets or sets unique cluster node identity of self.
        /// </summary>
        public object HostIdentity;

        /// <summary>
        /// Gets or sets local version identifier.
        /// </summary>
        public string Version;
    }
}
