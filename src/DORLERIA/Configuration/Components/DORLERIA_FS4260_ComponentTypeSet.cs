/*
 * Collects, in one private static array, type references to the 4260 file system, mount table,
 * workspace, publication and search classes. It also covers security, manifest, messaging,
 * serialization, repository and mounting classes. The array is built once, when the class is first
 * used. Referencing each type with typeof ties these types to the class without creating any
 * instances.
 */
using System;

using DORLERIA;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Contacts;
using DORLERIA.Diagnostics;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Messages;
using DORLERIA.Notifications;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Serialization;
using DORLERIA.Security;
using DORLERIA.Streams;
using Common;
using Common.Collections;
using Common.Stateful;

using Security.Context;
using Security.Certificates;

namespace DORLERIA.Configuration.Components
{
    class DORLERIA_FS4260_ComponentTypeSet
    {
        /// <summary>
        /// Entries are grouped by service area; DataSetMapper&lt;&gt; is stored as an open generic
        /// type, and interfaces sit alongside concrete classes.
        /// </summary>
        private static readonly Type[] _types =
        {
            typeof(DORLERIA4260FileSystem),
            typeof(MountTable),
            typeof(MountTableSerializer),
            typeof(DORLERIAWorkspace),
            typeof(DORLERIAWorkspaceProjector),
            typeof(PublicationCache),
            typeof(PublishTask),
            typeof(SearchTask),
            // namespace and account management
            typeof(ICollectionManager),
            typeof(CollectionManagerExtensions),
            // security services
            typeof(DORLERIATrustMonitor),
            typeof(DORLERIACertificateResolver),
            typeof(CollectionManagerExtensions),
            // manifest services
            typeof(DORLERIARepositoryManifestResolver),
            // messaging services
            typeof(CollectionObserver),
            typeof(DORLERIAMessageConverter),
            typeof(IFspProvider),
            // serialization extensibility
            typeof(DataSetMapper<>),
            // repositories
            typeof(RepositoryPreferencesManager),
            // mounting services,
            typeof(MountManager),
            typeof(DORLERIAPublicationManager),
        };
    }
}
