namespace Security.ECAP.States {
    /// <summary>
    /// A state that implements this allows a certificate to be issued.
    /// </summary>
    internal interface AllowCertificate {
    }
}
