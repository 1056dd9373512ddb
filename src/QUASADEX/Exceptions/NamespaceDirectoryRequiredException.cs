using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class NamespaceDirectoryRequiredException : Exception, IGeneralException
    {
        /// <exclude />
        public NamespaceDirectoryRequiredException(string message)
            : base(message)
        {
        }
    }
}
