/*
 * Internal event signature that carries connection availability arguments.
 */
namespace BRIVOTEC.Network.Physical.Connections
{
	internal delegate void ConnectionAvailabilityEventHandler(object sender, ConnectionAvailabilityEventArgs e);
}
