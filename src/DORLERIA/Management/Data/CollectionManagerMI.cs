/*
 * Plain field record filled by the collection manager source. The workspace fields keep their
 * defaults for non-workspace managers.
 */
using Common;

namespace DORLERIA.Management.Data
{
    /// <summary>
    /// Mi record for collection manager
    /// </summary>
    public class CollectionManagerMI
    {
        public string DefaultRepository;
        public string DefaultUserName;
        public bool IsInventoryMounted;
        public string Implementation;
        public string ApplicationHostURI;

        public CollectionManagerMI() 
        {
           
        }
    }
}
