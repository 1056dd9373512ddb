namespace Security.ECIC.State
{
    /// <summary>
    /// Indicate the certificate is in a state where it can accept
    /// the final Accept value.
    /// </summary>
    /// <remarks>
    /// Only the final accept value can complete the Accept value.
    /// So only one certificate can be outstanding with pending state.
    /// </remarks>
    interface CanAcceptCertificate
    {
        // nothing.
    }
}
