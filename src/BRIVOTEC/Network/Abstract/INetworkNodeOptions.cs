/*
 * Public relay choice per message, with the same shape as the internal route option.
 */
namespace BRIVOTEC.Network.Abstract
{
	public interface INetworkNodeOptions
	{
		bool WantRelay(Message message);
	}
}
