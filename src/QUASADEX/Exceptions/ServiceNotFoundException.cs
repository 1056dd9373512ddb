/*
 * Message-only exception that also implements IGeneralException, so type checks against that
 * interface match it.
 */
using System;

using QUASADEX.Interfaces;

namespace QUASADEX.Exceptions
{
    public class ServiceNotFoundException : Exception, IGeneralException
    {
        public ServiceNotFoundException(string message) : base(message) { }
    }
}
