/*
 * Record source over the Tasks list; GetRecords returns that list itself, or null if Tasks is
 * unset.
 */
using System.Collections.Generic;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Task.Results
	{

	public class TaskListResult : RecordSource<TaskStatusResult>
		{
		public List<TaskStatusResult> Tasks;

		public override IEnumerable<object> GetRecords ()
			=> Tasks;
		}
	}
