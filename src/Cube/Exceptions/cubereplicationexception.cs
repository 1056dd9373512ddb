/*
 * Message-only exception deriving directly from Exception, with no inner exception.
 */
using System;
namespace Cube.Exceptions
{
    public class CubeReplicationException : Exception
    {
        public CubeReplicationException(string message)
            : base(message)
        {
        }
    }
}
