using System;

namespace Cube.Exceptions
{
    /// <summary>
    /// Quota exceeded.
    /// </summary>
    [Serializable]
    public class QuotaExceededException : ProviderException
    {
        /// <summary>
        /// Creates a new instance of the QuotaExceededException class.
        /// </summary>
        public QuotaExceededException() : base()
        {
        }
    }
}
