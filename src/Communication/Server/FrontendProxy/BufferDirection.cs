namespace Communication.Server.FrontendProxy
{
    /// <summary>
    /// Data buffer flow direction.
    /// </summary>
    public enum BufferDirection
    {
        /// <summary>
        /// Bit flags that handlers test with &amp;, so Both (3) matches either branch.
        /// </summary>
        Outgoing = 0x1,
        Incoming = 0x2,
        Both = 0x3
    }
}
