/*
 * Groups thirty command and interface type sets into one composite, so a caller can take the sets
 * through GetTypeSets or a single type sequence through GetTypes. GetTypeSets is an iterator that
 * builds a new instance of each set only when enumeration reaches it, in the order written.
 * GetAdditionalTypes contributes nothing. GetTypes hands the composite itself to
 * CompositeTypeSetHelper.GetAllTypes to produce the combined result.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Configuration.InterfaceTypeSets;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class CommonCommandTypeSet : ICompositeTypeSet
    {
        /// <summary>
        /// Deferred: no set is constructed until the sequence is walked, and each new enumeration
        /// builds fresh set objects. BasicCommandTypeSet is listed here and is also yielded by
        /// IdentityCommandTypeSet's own GetTypeSets, which this list includes as well.
        /// </summary>
        public IEnumerable<ITypeSet> GetTypeSets()
        {
            yield return new BasicCommandTypeSet();
            yield return new BuildCommandTypeSet();
            yield return new CatalogCommandTypeSet();
            yield return new ChainCommandTypeSet();
            yield return new DatabaseCommandTypeSet();
            yield return new DeploymentCommandTypeSet();
            yield return new IdentityCommandTypeSet();
            yield return new InfrastructureCommandTypeSet();
            yield return new LoggingCommandTypeSet();
            yield return new MailCommandTypeSet();
            yield return new NamespaceCommandTypeSet();
            yield return new PlatformCommandTypeSet();
            yield return new PlatformSecurityCommandTypeSet();
            yield return new PresentationCommandTypeSet();
            yield return new PublicationCommandTypeSet();
            yield return new SecurityCommandTypeSet();
            yield return new ServerCommandTypeSet();
            yield return new ServiceControllerCommandTypeSet();
            // The only entry here taken from the InterfaceTypeSets namespace, which is why that
            // namespace is imported.
            yield return new SessionAuthenticationInterfaceTypeSet();
            yield return new SessionCommandTypeSet();
            yield return new SetupCommandTypeSet();
            yield return new StorageCommandTypeSet();
            yield return new WorkspaceCommandTypeSet();
            yield return new KeyStoreCommandTypeSet();
            yield return new DiagnosticsCommandTypeSet();
            yield return new NetworkCommandTypeSet();
            yield return new AssetCommandTypeSet();
            yield return new AuthorityCommandTypeSet();
            yield return new ConversationCommandTypeSet();
            yield return new RouterCommandTypeSet();
        }
    
        public IEnumerable<Type> GetAdditionalTypes()
        {
            // An empty sequence: this composite adds no types beyond those of its member sets.
            yield break;
        }
    
        public IEnumerable<Type> GetTypes()
        {
            return CompositeTypeSetHelper.GetAllTypes(this);
        }
    }

}
