using Common.Stateful;

namespace DRATAVEL.Setup.Actions.TCPSessionRecovery
{
	/// <summary>
	/// A nested step ended; the configurator returns to the state that started it.
	/// </summary>
	internal class RevertFromNestedEvent : StatefulObject.EventBase
	{
	}
}
