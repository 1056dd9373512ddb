/*
 * Task command with no syntax attribute and no fields, listing ICommandWithResult.
 */
using Common;

namespace QUASADEX.Commands.Task
	{

	public class TaskManagerGetCommand : TaskCommand, ICommandWithResult, ICommandBase
		{
		}
	}
