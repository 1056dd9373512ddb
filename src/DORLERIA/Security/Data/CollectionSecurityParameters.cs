/*
 * Plain set of inputs for collection security operations: the acting context, whether creation is
 * allowed, the collection and owner, and where repository and certificates are found.
 */
using DORLERIA.Publications;
using Security.Context;
using DORLERIA.Publications.Data;

namespace DORLERIA.Security.Data
{
    public class CollectionSecurityParameters
    {
        public ISecurityContext         Actor;
        public bool                     AllowCreate;
        public string                   CollectionURI;
        public string                   OwnerUserName;
        public IRepositoryLocator       Repository;
        public ICertificateResolver     Resolver;
        public SharingGroup             SG;
    }
}
