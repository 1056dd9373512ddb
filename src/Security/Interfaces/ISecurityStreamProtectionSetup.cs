namespace Security.Interfaces
{
    /// <summary>
    /// A stream protection that still takes its key.
    /// </summary>
    public interface ISecurityStreamProtectionSetup : ISecurityStreamProtection, ISecuritySetup
    {
    }
}
