/*
 * Configures a group security mapper entirely from one collection workspace. It supplies a
 * certificate resolver, manifest cache and group URI, and uses the workspace default repository
 * and security actor unless non-null arguments override them.
 */
using DORLERIA.Extensions;
using DORLERIA.Repositories;

using Security.Context;


namespace DORLERIA.Security
{
   public class DORLERIAGroupSecurityMapper :GroupSecurityMapper
   {
      /// <summary>Initializes a new mapper instance</summary>
      /// <param name="workspace">local collection workspace</param>
      /// <param name="groupuri">identifying the group</param>
      public DORLERIAGroupSecurityMapper(ICollectionManager workspace, string groupuri, IRepositoryLocator repository = null, ISecurityContext security = null)
      {
         base.Resolver = new DORLERIACertificateResolver(workspace);
         base.Repository = repository ?? workspace.DefaultRepository;
         base.Actor = security ?? workspace.DefaultSecurity;
         base.ManifestCache = workspace.ManifestCache;
         base.CollectionURI =  groupuri;
      }
   }
}
