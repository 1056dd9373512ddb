namespace Security.ECAP.States {
    /// <summary>
    /// An authority state that implements this allows the certificate to be published.
    /// </summary>
    internal interface AuthorityCanPublish {
    }
}
