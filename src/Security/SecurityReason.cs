namespace Security
{
    /// <summary>
    /// Root class for protocol handler negotiation reasons.
    /// </summary>
    public abstract class SecurityReason
    {
       /// <summary>
       /// The constructor is protected, so only derived reasons can be created.
       /// </summary>
       protected SecurityReason()
       {
       }
    }
}
