namespace Security.Diagnostics
{
    /// <summary>
    /// Trace flags: marker types switched on by type with ClassTrace.SetTrace and read with
    /// ClassTrace.IsTraceEnabled.
    /// </summary>
    public class AuthenticationContextTraceFlag { }
    public class EcicCertificateWarningsTraceFlag { }
    public class KeyCatalogDatabaseTraceFlag { }
    public class KeyCatalogVerboseTraceFlag { }
    public class KeyStoreTraceFlag { }
    public class KeyStoreExportTraceFlag { }
    public class KeyStoreLoadingTraceFlag { }
    public class KeyStoreMethodContextTraceFlag { }
    public class KeyStoreSavingTraceFlag { }
    public class KeyStoreUpdateQueueTraceFlag { }
    public class KeyStoreVerboseTraceFlag { }
    public class KeyStoreWarningsTraceFlag { }
    public class LocalFileCatalogOpenCloseTraceFlag { }
    public class LocalFileCatalogTraceFlag { }
    public class SpuriousCertificateAcceptTraceFlag { }
    public class ValidationStatusTraceFlag { }
}
