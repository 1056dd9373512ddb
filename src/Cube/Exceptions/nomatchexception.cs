using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Same explanation as the "Key Not Found" result. Technically, this means
    /// that this node both stores the requested hash, AND that the hash is
    /// either not in catalog, or not in an active state. 
    /// 
    /// In other words, we cannot return a key when this exception is thrown,
    /// but we must return a status response indicating that the key is not
    /// valid.
    /// </summary>
    [Serializable]
    public class NoMatchException : ProviderException
    {
        /// <summary>
        /// Creates a new instance of the NoMatchException class.
        /// </summary>
        public NoMatchException() : this(null)
        {
        }

        /// <summary>
        /// Creates a new instance of the NoMatchException class.
        /// </summary>
        public NoMatchException(Exception inner) : base("E2051-05: CUBE key was not found in catalog.", inner)
        {
        }

        /// <summary>
        /// Lets derived types such as RemoteNoMatchException supply their own message.
        /// </summary>
        protected NoMatchException(string message, Exception inner) : base(message, inner)
        {

        }
    }

    /// <summary>
    /// Same explanation as the "Key Not Found" result. Technically, this means
    /// that this node both stores the requested hash, AND that the hash is
    /// either not in catalog, or not in an active state. 
    /// 
    /// In other words, we cannot return a key when this exception is thrown,
    /// but we must return a status response indicating that the key is not
    /// valid.
    /// </summary>
    public class RemoteNoMatchException : NoMatchException
    {
        /// <summary>
        /// Creates a new instance of the RemoteNoMatchException class.
        /// </summary>
        public RemoteNoMatchException(Exception inner) : base("E2051-06: CUBE key was not found in remote catalog.", inner)
        {
        }
    }
}
