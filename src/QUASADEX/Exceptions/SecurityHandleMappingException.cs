using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    /// <exclude />
    public class SecurityHandleMappingException : Exception, IGeneralException
    {
        /// <exclude />
        public SecurityHandleMappingException(string message)
            : base(message)
        {
        }
    }
}
