/*
 * Test command with no grammar and no members, listing ICommandWithResult.
 */
using QUASADEX.StereoTypes.Testing;
using QUASADEX.Commands.Testing.Parameters;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Testing.Abstract;
using QUASADEX.Interfaces;
using Common;
using Cf = QUASADEX;

namespace QUASADEX.Commands.Testing
	{
	public class TestManagerGetCommand : Abstract.TestCommand, ICommandBase, ICommandWithResult
		{

		}
	}
