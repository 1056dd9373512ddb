/*
 * Task list command with an empty syntax specification and no fields.
 */
using Common;

namespace QUASADEX.Commands.Task
	{

	[ SyntaxSpecification ]

	public class TaskListCommand : TaskCommand
		{
		}
	}
