/*
 * Offers only a constructor with no arguments and one that takes a message. There is no way to
 * pass an inner exception.
 */
#region BRIVOTEC.Common/Exceptions/CubeNetServicePublicationException.cs
namespace BRIVOTEC.Exceptions
{
    using System;

    public class ServicePublicationException : Exception
    {
        public ServicePublicationException() { }

        public ServicePublicationException(string message) : base(message)
        {
        }
    }
}
#endregion
