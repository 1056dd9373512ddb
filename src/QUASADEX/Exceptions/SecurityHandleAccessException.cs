/*
 * Message-only exception implementing IGeneralException; its single constructor accepts no inner
 * exception.
 */
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class SecurityHandleAccessException : Exception, IGeneralException
    {
        /// <exclude />
        public SecurityHandleAccessException(string message)
            : base(message)
        {
        }
    }
}
