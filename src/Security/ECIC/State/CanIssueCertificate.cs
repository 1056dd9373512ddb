namespace Security.ECIC.State
{
    /// <summary>
    /// Interface indicates certificate is in a state where it can issue.
    /// </summary>
    interface CanIssueCertificate
    {
        // no state to maintain.
    }
}
