/*
 * Message-only exception implementing IGeneralException; its single constructor accepts no inner
 * exception.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class NamespaceDirectoryCreationException : Exception, IGeneralException
    {
        /// <exclude />
        public NamespaceDirectoryCreationException(string message)
            : base(message)
        {
        }
    }
}
