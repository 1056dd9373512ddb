/*
 * Declares a builder for storage handles. WithOwner, WithDatabase and WithEnableMedia each return
 * an IStorageFactory, so settings can be chained, and CreateDatabaseAdapter takes no arguments.
 * The remaining members take an IExecutionContext. They create namespace file adapters, handles
 * from a locator, cascades and StorageCallContext objects.
 */
using System;


using QUASADEX.Commands;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Storage.Locators;

using Security;

using DORLERIA;
using DORLERIA.Security;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IStorageFactory
    {
        IStorageFactory WithOwner(ISecurityPrincipal owner);

        IStorageFactory WithDatabase(IDatabaseHandle database);

        IStorageFactory WithEnableMedia(Boolean enable);

        

        IStorageHandle CreateDatabaseAdapter();

        IStorageHandle CreateNamespaceFileAdapter(IExecutionContext ec, Object argument, IPrincipalHandle actor = null);

        IStorageHandle CreateStorageHandle(QUASADEX.IExecutionContext ec, object locator);

        IStorageHandle CreateCascade(IExecutionContext ec, CascadeStorageLocator locator, String uri);

        QUASADEX.Storage.StorageCallContext CreateStorageContext(IExecutionContext ec, object argument);
    }
}
