/*
 * Control element identifiers; RoutingData and RoutingAck implicitly take 1 and 2.
 */
namespace BRIVOTEC.Network.Physical
{
	public enum ControlElementIdentifier
	{
					AdapterData = 0,
					RoutingData, RoutingAck,
					RelayMessage = 17,
					DataAck = 19
	}
}
