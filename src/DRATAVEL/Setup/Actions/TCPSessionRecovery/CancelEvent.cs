using Common.Stateful;

namespace DRATAVEL.Setup.Actions.TCPSessionRecovery
{
	/// <summary>
	/// The user cancelled the configuration.
	/// </summary>
	internal class CancelEvent : StatefulObject.EventBase
	{
	}
}
