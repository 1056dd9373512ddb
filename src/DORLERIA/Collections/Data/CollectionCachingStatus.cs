/*
 * Plain holder for a caching connection string and its container file.
 */
namespace DORLERIA.Collections.Data
{
    public class CollectionCachingStatus
    {
        public string ConnectionString;
        public string ContainerFile;
    }
}
