using Common.Stateful;

namespace DRATAVEL.Setup.Actions.TCPSessionRecovery
{
	/// <summary>
	/// The configuration file was written.
	/// </summary>
	internal class ConfigurationSavedEvent : StatefulObject.EventBase
	{
	}
}
