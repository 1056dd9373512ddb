/*
 * Declares a package manager indication, adding no members to Indication.
 */
namespace QUASADEX.Commands.Deployment.Results
{
	using QUASADEX.Commands;

	public class PackageManagerIndication : Indication
	{
	}
}
