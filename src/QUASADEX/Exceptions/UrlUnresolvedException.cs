/*
 * Message-only exception that also implements IGeneralException for interface type checks.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class UrlUnresolvedException : Exception, IGeneralException
    {
        public UrlUnresolvedException(string message) : base(message) { }
    }
}
