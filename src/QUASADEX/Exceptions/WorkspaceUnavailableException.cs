/*
 * Message-only exception that also implements IGeneralException for interface type checks.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class WorkspaceUnavailableException : Exception, IGeneralException
    {
        public WorkspaceUnavailableException(string message) : base(message) { }
    }
}
