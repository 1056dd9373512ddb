namespace Communication.Client.POP3.Implementation
{
    /// <summary>
    /// Marks the client states in which the connection may be switched to a secure stream.
    /// </summary>
    internal interface ISupportSecuritySwitch
    {
    }
}
