namespace Security.ECAP.States {
    /// <summary>
    /// A state that implements this accepts the peer's certificate.
    /// </summary>
    internal interface AcceptCertificate {
    }
}
