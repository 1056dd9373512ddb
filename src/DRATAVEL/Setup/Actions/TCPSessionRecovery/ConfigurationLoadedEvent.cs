using Common.Stateful;

using DRATAVEL.Configuration;

namespace DRATAVEL.Setup.Actions.TCPSessionRecovery
{
	/// <summary>
	/// The configuration file was read; IsPresent is false when there was none.
	/// </summary>
	internal class ConfigurationLoadedEvent : StatefulObject.EventBase
	{
		public CUBEConfigurationParameters P { get; }

		public bool IsPresent { get; }

		public ConfigurationLoadedEvent(CUBEConfigurationParameters p, bool ispresent)
		{
			P = p;
			IsPresent = ispresent;
		}
	}
}
