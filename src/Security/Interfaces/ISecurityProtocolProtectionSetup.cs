namespace Security.Interfaces
{
    /// <summary>
    /// A protocol protection that still takes its key.
    /// </summary>
    public interface ISecurityProtocolProtectionSetup : ISecurityProtocolProtection, ISecuritySetup
    {
    }
}
