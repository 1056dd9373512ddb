namespace DRATAVEL.Setup.Data
{
	/// <summary>
	/// The next step the configurator's assessment points to.
	/// </summary>
	public enum AssessmentIndication
	{
		ElevationRequired,
		ConfigurationRequired,
		DnsConfiguration,
		CertificateRequired,
		ServiceInstall,
		ServiceStart,
		ConnectionFails,
		ReadyToRun
	}
}
