using QUASADEX.DataTypes;
using QUASADEX.Diagnostics;


namespace QUASADEX.Diagnostics
{
    #region Tracing Definitions


    /// <summary>
    /// The publication create trace flag.
    /// </summary>
    public class PublicationCreateTraceFlag : PublicationTraceFlag { }

    /// <summary>
    /// Publication HTML converter trace flag.
    /// </summary>
    public class PublicationHtmlConverterTraceFlag { }


    /// <summary>
    /// The remote principal trace flag.
    /// </summary>
    public class RemotePrincipalTraceFlag { }

    /// <summary>
    /// remote principal host trace flag.
    /// </summary>
    public class RemotePrincipalHostTraceFlag : RemotePrincipalTraceFlag  { }

    /// <summary>
    /// remote principal verbose trace flag.
    /// </summary>
    public class RemotePrincipalVerboseTraceFlag : RemotePrincipalTraceFlag { }

    /// <summary>
    /// remote principal state trace flag.
    /// </summary>
    public class RemotePrincipalStateTraceFlag : RemotePrincipalTraceFlag { }

    /// <summary>
    /// remote principal events trace flag.
    /// </summary>
    public class RemotePrincipalEventsTraceFlag : RemotePrincipalTraceFlag { }

    /// <summary>
    /// remote principal IO trace flag.
    /// </summary>
    public class RemotePrincipalIOTraceFlag : RemotePrincipalTraceFlag { }



    
    /// <summary>
    /// remote principal manager warning trace flag.
    /// </summary>
    public class RemotePrinipalManagerWarningsTraceFlag : RemotePrincipalTraceFlag { }


    /// <summary>
    /// remote principal manager verbose trace flag.
    /// </summary>
    public class RemotePrinipalManagerVerboseTraceFlag { }
    
    /// <summary>
    /// security search use default catalog control flag.
    /// </summary>
    public class SecuritySearchUseDefaultCatalogControlFlag { }

    /// <summary>
    /// session installer verbose trace flag
    /// </summary>
    public class SessionInstallerVerboseTraceFlag { }



    /// <summary>
    /// shell handler trace flag.
    /// </summary>
    public class ShellHandlerTraceFlag { }

    /// <summary>
    /// shell handler verbose trace flag.
    /// </summary>
    public class ShellHandlerVerboseTraceFlag : ShellHandlerTraceFlag { }
    


    /// <summary>
    /// storage stream trace flag.
    /// </summary>
    public class StorageStreamTraceFlag { }

    /// <summary>
    /// storage stream events trace flag.
    /// </summary>
    public class StorageStreamEventsTraceFlag : StorageStreamTraceFlag { }

    /// <summary>
    /// storage stream state trace flag.
    /// </summary>
    public class StorageStreamStateTraceFlag : StorageStreamTraceFlag { }

    /// <summary>
    /// storage stream verbose trace flag.
    /// </summary>
    public class StorageStreamVerboseTraceFlag : StorageStreamTraceFlag { }




    /// <summary>
    /// supervisor log trace flag.
    /// </summary>
    public class SupervisorLogTraceFlag { }
    
    /// <summary>
    /// supervisor log disable capture trace flag.
    /// </summary>
    public class SupervisorLogDisableCaptureTraceFlag { }


    /// <summary>
    /// temporary directory trace flag.
    /// </summary>
    public class TemporaryDirectoryTraceFlag { }



    /// <summary>
    /// testing manager events trace flag.
    /// </summary>
    public class TestingManagerEventsTraceFlag { }

    /// <summary>
    /// testing manager state trace flag.
    /// </summary>
    public class TestingManagerStateTraceFlag { }

    /// <summary>
    /// testing manager verbose trace flag.
    /// </summary>
    public class TestingManagerVerboseTraceFlag { }

    /// <summary>
    /// testing manager warnings trace flag.
    /// </summary>
    public class TestingManagerWarningsTraceFlag { }

    /// <summary>
    /// testing capture events trace flag.
    /// </summary>
    public class TestingCaptureEventsTraceFlag { }
    


    /// <summary>
    /// trace browser user log.
    /// </summary>
    public class TraceBrowserUserLog { }

    /// <summary>
    /// trace common handler.
    /// </summary>
    public class TraceCommonHandler { }
    /// <summary>
    /// trace freshness.
    /// </summary>
    public class TraceFreshness { }

    /// <summary>
    /// trace handles.
    /// </summary>
    public class TraceHandles { }

    /// <summary>
    /// key store supervisor trace.
    /// </summary>
    public class TraceKeyStoreSupervisor { }

    /// <summary>
    /// platform trace.
    /// </summary>
    public class TracePlatform { }

    /// <summary>
    /// resource content reference trace.
    /// </summary>
    public class TraceResourceContentReference { }



    /// <summary>
    /// trust list trace.
    /// </summary>
    public class TraceTrustList { }

    /// <summary>
    /// URL protocol trace.
    /// </summary>
    public class TraceURLProtocol { }
    


    /// <summary>
    /// trust collection trace flag.
    /// </summary>
    public class TrustCollectionTraceFlag { }

    /// <summary>
    /// trusted key validation trace flag.
    /// </summary>
    public class TrustedKeyValidationTraceFlag { }

    /// <summary>
    /// trust installation trace flag.
    /// </summary>
    public class TrustInstallationTraceFlag : InstallationTraceFlag { }

    /// <summary>
    /// trust collection import trace flag.
    /// </summary>
    public class TrustCollectionImportTraceFlag { }


    /// <summary>
    /// trust qualify trace flag.
    /// </summary>
    public class TrustQualifyTraceFlag { }

    /// <summary>
    /// trust qualify decider trace flag.
    /// </summary>
    public class TrustQualifyDeciderTraceFlag : TrustQualifyTraceFlag { }

    /// <summary>
    /// trust qualify collection trace flag.
    /// </summary>
    public class TrustQualifyCollectionTraceFlag : TrustQualifyTraceFlag { }

    /// <summary>
    /// trust qualify operation trace flag.
    /// </summary>
    public class TrustQualifyOperationTraceFlag : TrustQualifyTraceFlag { }

    /// <summary>
    /// trust qualify function trace flag.
    /// </summary>
    public class TrustQualifyFunctionTraceFlag : TrustQualifyTraceFlag { }

    /// <summary>
    /// trust qualify statement trace flag.
    /// </summary>
    public class TrustQualifyStatementTraceFlag : TrustQualifyTraceFlag { }

    /// <summary>
    /// trust intent validator warning trace flag.
    /// </summary>
    public class TrustIntentValidatorWarningTraceFlag : IdentityWarningTraceFlag { }

    /// <summary>
    /// trust qualify summary trace flag. 
    /// </summary>
    public class TrustQualifySummaryTraceFlag : TrustQualifyTraceFlag { }

    /// <summary>
    /// trust evidence trace flag.
    /// </summary>
    public class TrustEvidenceTraceFlag { }

    /// <summary>
    /// trust freshness trace flag.
    /// </summary>
    public class TrustFreshnessTraceFlag { }



    /// <summary>
    /// TTY stream IO trace flag
    /// </summary>
    public class TtyStreamIOTraceFlag { }

    /// <summary>
    /// TTY stream events trace flag
    /// </summary>
    public class TtyStreamEventsTraceFlag { }

    /// <summary>
    /// TTY stream state trace flag
    /// </summary>
    public class TtyStreamStateTraceFlag { }



    /// <summary>
    /// unknown content type trace flag.
    /// </summary>
    public class UnknownContentTypeTraceFlag { }
    

    /// <summary>
    /// wizard trace flag.
    /// </summary>
    public class WizardTraceFlag { }

    /// <summary>
    /// wizard events trace flag.
    /// </summary>
    public class WizardEventsTraceFlag : WizardTraceFlag { }

    /// <summary>
    /// wizard state trace flag.
    /// </summary>
    public class WizardStateTraceFlag : WizardTraceFlag { }


    /// <summary>
    /// workspace manager events trace flag.
    /// </summary>
    public class WorkspaceManagerEventsTraceFlag { }

    /// <summary>
    /// workspace manager verbose trace flag.
    /// </summary>
    public class WorkspaceManagerVerboseTraceFlag { }

    /// <summary>
    /// workspace object trace flag.
    /// </summary>
    public class WorkspaceObjectTraceFlag { }

    /// <summary>
    /// workspace object events trace flag.
    /// </summary>
    public class WorkspaceObjectEventsTraceFlag : WorkspaceObjectTraceFlag { }

    /// <summary>
    /// workspace object state trace flag.
    /// </summary>
    public class WorkspaceObjectStateTraceFlag : WorkspaceObjectTraceFlag { }

    /// <summary>
    /// workspace object verbose trace flag.
    /// </summary>
    public class WorkspaceObjectVerboseTraceFlag : WorkspaceObjectTraceFlag { }


    /// <summary>
    /// workspace object recovery trace flag.
    /// </summary>
    public class WorkspaceObjectRecoveryTraceFlag : WorkspaceObjectTraceFlag { }

    /// <summary>
    /// workspace query result trace flag.
    /// </summary>
    public class WorkspaceQueryResultTraceFlag { }

    /// <summary>
    /// workspace element events trace flag.
    /// </summary>
    public class WorkspaceElementEventsTraceFlag { }

    /// <summary>
    /// workspace element state trace flag.
    /// </summary>
    public class WorkspaceElementStateTraceFlag { }

    /// <summary>
    /// workspace element verbose trace flag.
    /// </summary>
    public class WorkspaceElementVerboseTraceFlag { }


    /// <summary>
    /// workspace rendering factory trace flag.
    /// </summary>
    public class WorkspaceRenderingFactoryTraceFlag { }
    
    /// <summary>
    /// workspace element installer trace flag.
    /// </summary>
    public class WorkspaceElementInstallerTraceFlag { }


    /// <summary>
    /// URL manager verbose trace flag.
    /// </summary>
    public class UrlManagerVerboseTraceFlag { }

    #endregion
}
