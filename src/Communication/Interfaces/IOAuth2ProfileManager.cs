/*
 * Contracts for OAuth 2 service profiles. A manager, which is also an IServiceProvider, opens a
 * profile from a client id and secret, and a configuration enumerates the available profiles.
 */
namespace Communication.Interfaces
{
	public interface IOAuth2ProfileManager : System.IServiceProvider
	{
		IOAuth2ServiceProfile OpenServiceProfile(string clientid, string clientsecret);
	}

	public interface IOAuth2ServiceProfile
	{
		string Name { get; }
		string ServerURL { get; }
		string ClientID { get; }
		string ClientSecret { get; }
	}

	public interface IOAuthConfiguration
	{
		System.Collections.Generic.IEnumerable<IOAuth2ServiceProfile> GetServiceProfiles();
	}
}
