/*
 * Enumerates session kinds and the modes of web session support.
 */
namespace Communication.Interfaces
{
    public enum SessionType
    {
        unspecified,
        user,
        pairing,
        shared
    }
  
    public enum WebSessionSupport
    {
        none,
        required,
        fallback,
        /// <summary>
        /// Set explicitly to 4, so no member takes the value 3.
        /// </summary>
        disabled = 4
    };

}
