using QUASADEX.Commands.Server;
using QUASADEX.Commands.Server.Results;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Routing
	{
	/// <summary>
	/// Represents the command to return the local default router instance.
	/// </summary>
	[SyntaxSpecification]
	public class RouterGetDefaultCommand : RouterCommand, ICommandWithResult
		{
		}
	}
