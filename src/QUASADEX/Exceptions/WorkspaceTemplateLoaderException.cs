/*
 * Message-only exception that implements IGeneralException, with InnerException always null.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class WorkspaceTemplateLoaderException : Exception, IGeneralException
    {
        public WorkspaceTemplateLoaderException(string message) : base(message) { }
    }
}
