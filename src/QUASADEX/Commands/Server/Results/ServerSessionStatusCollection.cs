namespace QUASADEX.Commands.Server.Results
{
	/// <summary>
	/// Status of the sessions of a server.
	/// </summary>
	public class ServerSessionStatusCollection
	{
	}
}
