/*
 * Plain exception type whose only constructor takes a message.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class DataElementTypeException : Exception
    {
        public DataElementTypeException(string message)
            : base(message)
        {
        }
    }
}
