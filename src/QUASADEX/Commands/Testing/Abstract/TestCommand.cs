/*
 * Abstract, member-less base for the testing commands; it does not implement ICommandBase, so the
 * testing commands here declare that interface themselves.
 */
using Cf = QUASADEX;
using QUASADEX.StereoTypes.Testing;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Task;
using QUASADEX.Commands.Task.Instructions;
using QUASADEX.Commands.Task.Parameters;
using QUASADEX.Commands.Testing.Parameters;
using QUASADEX.Interfaces;
using Common;
using local = QUASADEX.Commands.Testing;

namespace QUASADEX.Commands.Testing.Abstract
	{
	public abstract class TestCommand
		{
		}
	}
