using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Access permanently refused.
    /// </summary>
    [Serializable]
    public class AccessRefusedException : ProviderException
    {
        /// <summary>
        /// Creates a new instance of the AccessRefusedException class.
        /// </summary>
        public AccessRefusedException() : base()
        {
        }
    }
}
