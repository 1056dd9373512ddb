/*
 * Plain exception type whose only constructor takes a message.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class DataElementMalformedException : Exception
    {
        public DataElementMalformedException(string message)
            : base(message)
        {
        }
    }
}
