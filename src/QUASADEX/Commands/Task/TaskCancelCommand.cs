/*
 * Cancel command that gathers task references, either from a comma-separated list of TaskSpecifier
 * clauses through AddTask or from chained WithTask calls; duplicates are kept.
 */
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Task
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        Task = TaskSpecifier . AddTask($) . ;\r\n" +
		"\r\n" +
		"        Task { ',' Task }\r\n" +
		"    ") ]

	public class TaskCancelCommand : TaskCommand
		{
		void AddTask (object argument)
			=> Tasks.Add (argument);

		public TaskCancelCommand WithTask (long id)
			{
			AddTask (id);
			return this;
			}

		public List<object> Tasks = new List<object> ();
		}
	}
