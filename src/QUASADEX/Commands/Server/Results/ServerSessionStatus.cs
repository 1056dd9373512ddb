namespace QUASADEX.Commands.Server.Results
{
	/// <summary>
	/// Status of one server session.
	/// </summary>
	public class ServerSessionStatus
	{
	}
}
