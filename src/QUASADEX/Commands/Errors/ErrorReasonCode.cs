namespace QUASADEX.Commands.Errors
{
    /// <summary>
    /// Reason code of an error.
    /// </summary>
    public enum ErrorReasonCode
    {
        CertificateSubscriberName,
    }
}
