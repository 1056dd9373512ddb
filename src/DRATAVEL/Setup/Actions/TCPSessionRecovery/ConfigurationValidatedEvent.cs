using Common.Stateful;

namespace DRATAVEL.Setup.Actions.TCPSessionRecovery
{
	/// <summary>
	/// The configuration was checked; IsSuccess tells whether it can run.
	/// </summary>
	internal class ConfigurationValidatedEvent : StatefulObject.EventBase
	{
		public bool IsSuccess { get; }

		public ConfigurationValidatedEvent(bool issuccess)
		{
			IsSuccess = issuccess;
		}
	}
}
