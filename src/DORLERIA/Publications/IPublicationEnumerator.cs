using DORLERIA.Publications.Data;

namespace DORLERIA.Publications
{
    /// <summary>
    /// Defines the work contract for publication enumeration.
    /// </summary>
    public interface IPublicationEnumerator
    {
        /// <summary>
        /// Reads the next chunk of records; a chunk size of 0 is passed through as the default.
        /// </summary>
        System.Threading.Tasks.Task<PublicationRecord[]> ReadNext(int chunksize = 0);
    }
}
