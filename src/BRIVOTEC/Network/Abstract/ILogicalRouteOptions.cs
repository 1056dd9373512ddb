/*
 * Internal hook that gives a yes-or-no relay choice for each message.
 */
namespace BRIVOTEC.Network.Abstract
{
	internal interface ILogicalRouteOptions
	{
		bool WantRelay(Message message);
	}
}
