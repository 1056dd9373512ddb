namespace Security.ECIC.State
{
    /// <summary>
    /// Interface indicates certificate is in a state where the 
    /// resulting public key is available for use.
    /// </summary>
    interface PublicKeyAvailable
    {
        // nothing
    }
}
