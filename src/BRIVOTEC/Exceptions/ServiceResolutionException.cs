/*
 * Offers only a constructor with no arguments and one that takes a message, with no inner
 * exception.
 */
#region BRIVOTEC.Common/Exceptions/CubeNetServiceResolutionException.cs
namespace BRIVOTEC.Exceptions
{
    using System;

    public class ServiceResolutionException : Exception
    {
        public ServiceResolutionException() { }

        public ServiceResolutionException(string message) : base(message)
        {
        }
    }
}
#endregion
