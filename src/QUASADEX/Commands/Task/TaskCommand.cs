/*
 * Abstract base for task commands that only implements ICommandBase.
 */
using Common;

namespace QUASADEX.Commands.Task
	{

	public abstract class TaskCommand : ICommandBase
		{
		}
	}
