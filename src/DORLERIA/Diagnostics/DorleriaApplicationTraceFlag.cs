using Common;

namespace DORLERIA.Diagnostics
{
    /// <summary>
    /// Base class for all trace flags owned by DORLERIA components.
    /// </summary>
    public class DORLERIAApplicationTraceFlag
    {
    }

    /// <summary>
    /// Set to enable output of warnings.
    /// </summary>
    public class DORLERIAWarningsTraceFlag : DORLERIAApplicationTraceFlag
    {
    }

    /// <summary>
    /// Set to enable verbose input of manifest instructions.
    /// </summary>
    public class DORLERIAInstructionVerboseTraceFlag : DORLERIAApplicationTraceFlag
    {
    }

    /// <summary>
    /// Set to enable validation of manifest builder operations.
    /// </summary>
    public class DORLERIAManifestBuilderValidationTraceFlag : DORLERIAApplicationTraceFlag
    {
    }

    /// <summary>
    /// Set to enable logging of io operations in cube drivers.
    /// </summary>
    public class DORLERIACubeDriverIOTraceFlag : DORLERIAApplicationTraceFlag
    {
    }

    /// <summary>
    /// Base class for all trace flags owned by the FileSystemProvider
    /// component.
    /// </summary>
    public class AONFSPTraceFlag
    {
    }

    /// <summary>
    /// Set this flag to enable event output to the trace for the life time
    /// of the repository.
    /// </summary>
    public class AONFSPEventsTraceFlag : AONFSPTraceFlag
    {
    }

    /// <summary>
    /// Set to trace calls related to I/O operations.
    /// </summary>
    public class AONFSPIOTraceFlag : AONFSPTraceFlag
    {
    }

    /// <summary>
    /// Set to trace operations in FSP.
    /// </summary>
    public class AONFSPVerboseTraceFlag : AONFSPTraceFlag
    {
    }

    /// <summary>
    /// Set to include verbose output from the aggregator.
    /// </summary>
    public class DORLERIAAggregationVerboseTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the publisher.
    /// </summary>
    public class DORLERIAPublisherTraceFlag
    {
    }

    /// <summary>
    /// Forces output on the trace channel whenever instructions are
    /// applied by the publisher.
    /// </summary>
    public class DORLERIAPublisherActionsTraceFlag : DORLERIAPublisherTraceFlag
    {
    }

    /// <summary>
    /// Set to force output of warnings.
    /// </summary>
    public class DORLERIAPublisherWarningsTraceFlag : DORLERIAPublisherTraceFlag
    {
    }

    /// <summary>
    /// Set to force verbose output from the publisher.
    /// </summary>
    public class DORLERIAPublisherVerboseTraceFlag : DORLERIAPublisherTraceFlag
    {
    }

    /// <summary>
    /// Set to make the publisher ignore invalid channels in a media cube.
    /// </summary>
    public class DORLERIAPublisherIgnoreInvalidChannelsTraceFlag : DORLERIAPublisherTraceFlag
    {
    }

    /// <summary>
    /// Set to disable the use of advertisement locations.
    /// </summary>
    public class DORLERIADisableAdvertisementLocationsTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the security components.
    /// </summary>
    public class DORLERIASecurityTraceFlag
    {
    }

    /// <summary>
    /// Set to force output of the certificate chain.
    /// </summary>
    public class DORLERIACertificateChainTraceFlag : DORLERIASecurityTraceFlag
    {
    }

    /// <summary>
    /// Set to cause the certificate store to be ignored.
    /// </summary>
    public class DORLERIACertificateIgnoreCertStoreTraceFlag : DORLERIASecurityTraceFlag
    {
    }

    /// <summary>
    /// Set to cause output of summaries for each certificate.
    /// </summary>
    public class DORLERIACertificateSummaryTraceFlag : DORLERIASecurityTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the CertificateManager
    /// component.
    /// </summary>
    public class DORLERIACertificateManagerTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the CertificateResolver 
    /// component.
    /// </summary>
    public class DORLERIACertificateResolverTraceFlag
    {
    }

    /// <summary>
    /// Set to enable the output of warnings.
    /// </summary>
    public class DORLERIACertificateResolverWarningsTraceFlag : DORLERIACertificateResolverTraceFlag
    {
    }

    /// <summary>
    /// Set to force output of events.
    /// </summary>
    public class DORLERIACertificateResolverEventsTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the publication protection
    /// component.
    /// </summary>
    public class DORLERIAPublicationProtectionTraceFlag
    {
    }

    /// <summary>
    /// Set to enable verbose output from the component. Verbose output 
    /// includes starting and completion of cryptographic functions.
    /// </summary>
    public class DORLERIAPublicationProtectionVerboseTraceFlag : DORLERIAPublicationProtectionTraceFlag
    {
    }

    /// <summary>
    /// Set to enable output of events from the publication protection
    /// component.
    /// </summary>
    public class DORLERIAPublicationProtectionEventsTraceFlag : DORLERIAPublicationProtectionTraceFlag
    {
    }

    /// <summary>
    /// Set to enable verbose output about root certificates.
    /// </summary>
    public class DORLERIARootCertificateVerboseTraceFlag
    {
    }

    /// <summary>
    /// Set to cause output of the status of all root certificates.
    /// </summary>
    public class DORLERIARootCertificateEventsTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the FileAccessor
    /// component.
    /// </summary>
    public class DORLERIAFileAccessorTraceFlag
    {
    }

    /// <summary>
    /// Set to enable the output of event logging in the file accessor
    /// component.
    /// </summary>
    public class DORLERIAFileAccessorEventsTraceFlag : DORLERIAFileAccessorTraceFlag
    {
    }

    /// <summary>
    /// Set to include verbose trace output from the file accessor
    /// component.
    /// </summary>
    public class DORLERIAFileAccessorVerboseTraceFlag : DORLERIAFileAccessorTraceFlag
    {
    }

    /// <summary>
    /// Base class for trace flags owned by the IORepositoryDriver.
    /// </summary>
    public class DORLERIARepositoryDriverTraceFlag
    {
    }

    /// <summary>
    /// Trace driver io operations.
    /// </summary>
    public class DORLERIARepositoryIODriverTraceFlag : DORLERIARepositoryDriverTraceFlag
    {
    }

    /// <summary>
    /// Base class of trace flags owned by the shell component.
    /// </summary>
    public class DORLERIAShellTraceFlag
    {
    }

    /// <summary>
    /// Set this flag to enable output of details regarding cleanup
    /// operations in the shell.
    /// </summary>
    public class DORLERIAShellCleanupTraceFlag : DORLERIAShellTraceFlag
    {
    }
}
