namespace Security.Interfaces
{
	/// <summary>
	/// Creates both ends of a principal's security protocol.
	/// </summary>
	public interface ISecurityProtocolFactory : ISecurityProtocolServerFactory, ISecurityProtocolClientFactory
	{
	}
}
