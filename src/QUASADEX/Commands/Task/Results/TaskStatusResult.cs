/*
 * Per-task status record; NextRun is a nullable DateTime, other fields are plain.
 */
using System;

namespace QUASADEX.Commands.Task.Results
	{

	public class TaskStatusResult
		{
		public long ID;
		public string Label;
		public Type Implementation;
		public ObjectState State;
		public DateTime? NextRun;
		public object Error;
		}
	}
