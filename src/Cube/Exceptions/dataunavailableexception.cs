namespace Cube.Exceptions
{
    /// <summary>
    /// For situations in which data is mathematically available from the system but 
    /// can't be located
    /// </summary>
    public class DataUnavailableException : ProviderException
    {
        /// <summary>
        /// Goes through ProviderException always with a null inner exception.
        /// </summary>
        public DataUnavailableException(string message) : base(message, null)
        {
        }
    }
}
