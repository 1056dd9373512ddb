using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <summary>
    /// Indicates that a assumed manifest could not be retrieved by the provider.
    /// </summary>
    internal class PackageManifestRequiredException : Exception, IGeneralException
    {
        /// <exclude />
        public PackageManifestRequiredException(string message)
            :base(message)
        {
        }
    }
}
