/*
 * Names the storage, volume and cube command family as a composite type set. GetTypes hands this
 * instance to CompositeTypeSetHelper and returns what it builds. GetTypeSets supplies a nested
 * stream-locator set, and GetAdditionalTypes lists further types one by one. Membership comes from
 * this list, not from namespaces, so types from Storage, Cube, Network, Identifiers and
 * StereoTypes all appear. Both listing methods are iterators: nothing runs until a caller
 * enumerates, and each enumeration starts again at the first yield.
 */
namespace QUASADEX.Configuration.CommandTypeSets {
    using System;
    using System.Collections.Generic;
    using Common;
    using QUASADEX.Commands;

    public class StorageCommandTypeSet: ICompositeTypeSet {
        public IEnumerable<Type> GetTypes() {
            return CompositeTypeSetHelper.GetAllTypes(this);
        }

        public IEnumerable<ITypeSet> GetTypeSets() {
            // A new nested set is created on each enumeration, so separate enumerations never
            // share one instance.
            yield return new QUASADEX.Commands.Storage.StreamLocatorTypeSet();
        }

        public IEnumerable<Type> GetAdditionalTypes() {
            // Types come out in the order of these yields. The shared identifier, state, locator
            // and stereotype types come first, ahead of every command type.
            yield return typeof(BinaryIdentifier);
            yield return typeof(ObjectState);
            yield return typeof(StorageLocator);
            yield return typeof(StereoType);
            // Storage commands and their results are written fully qualified, so this list does
            // not depend on the file's using directives for them.
            yield return typeof(QUASADEX.Commands.Storage.StorageCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageOpenCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageStatusCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageListCommand);
            yield return typeof(QUASADEX.Commands.Storage.Results.StorageStatusItem);
            yield return typeof(QUASADEX.Commands.Storage.Results.StorageStatusCollection);
            yield return typeof(QUASADEX.Commands.Storage.StorageQueryCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageOpenTemporaryCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageResolveCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageCacheStatusCommand);

            // storage volumes
            yield return typeof(QUASADEX.Commands.Storage.Volumes.VolumeSpecifier);
            yield return typeof(QUASADEX.Commands.Storage.Volumes.VolumeUpdateDescriptor);
            yield return typeof(QUASADEX.Commands.Storage.Volumes.VolumeUpdateRange);
            yield return typeof(QUASADEX.Commands.Storage.Volumes.VolumeStatusResult);
            yield return typeof(QUASADEX.Commands.Storage.Volumes.VolumeStatusCollection);
            // The volume commands follow the volume specifier, descriptor, range and result types
            // yielded just above.
            yield return typeof(QUASADEX.Commands.Storage.StorageVolumeOpenCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageVolumeStatusCommand);
            yield return typeof(QUASADEX.Commands.Storage.StorageVolumeCopyCommand);
            yield return typeof(QUASADEX.Commands.Storage.Results.StorageCacheStreamStatus);
            yield return typeof(QUASADEX.Commands.Storage.Results.StorageCacheStatus);

            // cube cluster audit manifest:
            yield return typeof(QUASADEX.StereoTypes.Trust.CubeClusterManifest);

            // cube cluster network nodes:
            yield return typeof(QUASADEX.Commands.Identifiers.CubeClusterNodeServiceSpecifier);
            // The specifier, template, adapter reference and endpoint descriptor types here come
            // from several namespaces; only their place in this list makes them members.
            yield return typeof(QUASADEX.Commands.Identifiers.CubeStorageUtilizationReportingServiceSpecifier);
            yield return typeof(QUASADEX.Commands.Cube.CubeNetworkEndPointTemplate);
            yield return typeof(QUASADEX.Commands.Cube.Adapter.CubeAdapterReference);
            yield return typeof(QUASADEX.Commands.NetworkEndPointDescriptor);
            yield return typeof(QUASADEX.Commands.Network.CubeNetworkEndPointDescriptor);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeMediaSummaryItem);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeMediaSummaryCollection);
            yield return typeof(QUASADEX.Commands.Cube.CubeMediaSpecifier);
            yield return typeof(QUASADEX.Commands.Cube.CubeMediaDirectorySpecifier);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNetworkComponentStatus);
            yield return typeof(QUASADEX.Commands.Network.NetworkPerformanceStatus);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNetworkConnectionStatus);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNetworkStatusResult);
            yield return typeof(QUASADEX.Commands.Cube.Parameters.CubeCascadeSpecifier);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNodeQuotaStatus);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNodeStatusSummary);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNodeStatus);
            // A stereotype type listed among the node types rather than in TrustIntentTypeSet with
            // the trust stereotypes.
            yield return typeof(QUASADEX.StereoTypes.CubeClusterNodeStereoType);

            // cube commands:
            yield return typeof(QUASADEX.Commands.Cube.CubeCommand);
            // Base cube command types open the command group; more cube commands follow under the
            // headings below.
            yield return typeof(QUASADEX.Commands.Cube.CubeNetworkCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeAdapterCommand);

            // cube backup:
            
            yield return typeof(QUASADEX.Commands.Cube.CubeNetworkManagerGetCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeOpenCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeContingentBindCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeStorageStatusCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeDomainBindCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeTransferCommand);
            yield return typeof(QUASADEX.Commands.Cube.Adapter.CubeAdapterBindCommand);
            yield return typeof(QUASADEX.Commands.Cube.Adapter.CubeAdapterConnectCommand);
            yield return typeof(QUASADEX.Commands.Cube.Adapter.CubeAdapterStatusCommand);
            // cube network
            yield return typeof(QUASADEX.Commands.Cube.CubeNetworkStatusCommand);
            // Node create, connect, status and setup commands come from the Cube.Node namespace
            // and are listed with the network types.
            yield return typeof(QUASADEX.Commands.Cube.Node.CubeNodeCreateCommand);
            yield return typeof(QUASADEX.Commands.Cube.Node.CubeNodeConnectCommand);
            yield return typeof(QUASADEX.Commands.Cube.Node.CubeNodeStatusCommand);
            yield return typeof(QUASADEX.Commands.Cube.Node.CubeNodeSetupCommand);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNetworkStatusResult);
            yield return typeof(QUASADEX.Commands.Cube.CubeNetworkStatusCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeMediaListCommand);
            yield return typeof(QUASADEX.Commands.Cube.CubeMediaAssignCommand);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNodeKeySetStatusResult);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNodeRouteStatus);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeNodeRouteSummary);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeRoutingEntryStatus);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeRoutingEntryResult);
            yield return typeof(QUASADEX.Commands.Cube.Results.CubeRoutingSummaryResult);

            // contingent manifest search

            yield return typeof(QUASADEX.Commands.Storage.ContingentManifestSearchCommand);
            // A cube settings element is listed under the contingent manifest search heading and
            // closes the sequence.
            yield return typeof(QUASADEX.Commands.Cube.CubeContingentSettingsElement);
        }
    }
}
