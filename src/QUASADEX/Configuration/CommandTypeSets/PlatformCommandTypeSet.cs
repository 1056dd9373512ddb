/*
 * Exposes a static array of platform types as an ITypeSet. The array holds service and storage
 * specifiers, configuration parameter identifiers, an administrator condition and service
 * checkers. It also holds the platform commands for waiting, catalog, directory, domain, home,
 * configuration, requisites, restart, memory info and the service bus. GetTypes hands back that
 * one array, which is shared by all instances.
 */
using System;

using Common;

using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Platform.Specifiers;
using QUASADEX.Commands.Platform.Conditions;
using QUASADEX.Commands.Platform.Parameters;

namespace QUASADEX.Configuration.CommandTypeSets {
    public class PlatformCommandTypeSet : ITypeSet {
        /// <summary>
        /// IEnumerable is written with its full namespace because the file imports System but not
        /// System.Collections.Generic.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// Static and readonly, so the array is built once for the type and every instance returns
        /// it. The Storage and Results entries carry full namespaces because those namespaces are
        /// not imported.
        /// </summary>
        private static readonly Type[] _types = new Type[] {
            typeof(QUASADEX.Commands.Storage.Volumes.VolumeSpecifier),
            typeof(PlatformServiceSpecifier),
            typeof(DefaultStorageServiceSpecifier),
            typeof(HomeBaseSpecifier),
            typeof(CommonInstallationDirectory),
            typeof(AppSettingsParameterIdentifier),
            typeof(ConnectionStringParameterIdentifier),
            typeof(QUASADEX.Commands.Storage.ConceptualStorageLocator),
            typeof(PlatformIsAdministratorCondition),
            typeof(PlatformConfigurationKeys),
            typeof(PlatformServiceChecker),
            typeof(PlatformNetworkServiceChecker),
            typeof(PlatformDatabaseServiceChecker),
            typeof(PlatformApplicationChecker),
            typeof(PlatformWaitCommand),
            typeof(PlatformSecurityKeyQualifyCommand),
            typeof(PlatformIdentityLocatorSelectCommand),
            typeof(PlatformCatalogSetCommand),
            typeof(PlatformCatalogGetCommand),
            typeof(PlatformDirectoryGetCommand),
            typeof(PlatformDirectorySetCommand),
            typeof(PlatformDirectoryStatusCommand),
            typeof(PlatformDomainGetCommand),
            typeof(PlatformHomeGetCommand),
            typeof(PlatformConfigurationParameterGetCommand),
            typeof(PlatformConfigurationInquiryCommand),
            typeof(PlatformConfigurationWriteCommand),
            typeof(PlatformConfigurationReadCommand),
            typeof(PlatformNamespaceMapCommand),

            typeof(PlatformRequisiteAcquireCommand),
            typeof(PlatformRequisiteRegisterCommand),
            typeof(PlatformRequisiteWaitCommand),
            typeof(PlatformRequisiteListCommand),

            typeof(RestartCommand),

            typeof(QUASADEX.Commands.Platform.Results.MemoryInfoResult),
            typeof(MemoryInfoCommand),

            typeof(ServiceBusCommand),
        };
    }
}
