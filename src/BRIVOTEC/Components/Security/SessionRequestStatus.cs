namespace BRIVOTEC.Components.Security
{
    /// <summary>
    /// What a session does with a service request: start authenticating, hold it until the session
    /// is ready, or pass it through.
    /// </summary>
    public enum SessionRequestStatus
    {
        Authenticate,
        Wait,
        Pass
    }
}
