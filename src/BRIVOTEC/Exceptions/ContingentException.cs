/*
 * Offers the three usual exception constructors: no arguments, a message, and a message with an
 * inner exception.
 */
#region BRIVOTEC.Common/Exceptions/ContingentException.cs
namespace BRIVOTEC.Exceptions
{
    using System;

    public class ContingentException : Exception
    {
        public ContingentException() { }

        public ContingentException(string message) : base(message)
        {
        }

        public ContingentException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
#endregion
