/*
 * Plain exception type whose only constructor takes a message.
 */
using System;

namespace DRATAVEL.Exceptions
{
    public class DataElementRequiredException : Exception
    {
        public DataElementRequiredException(string message)
            : base(message)
        {
        }
    }
}
