/*
 * Trigger command whose grammar sets Source, Supervisor, Once and Action from single clauses,
 * while each WHEN clause appends one notification stereotype to EventKinds.
 */
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Task
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        {\r\n" +
		"            ON identifier-with-suffix . Source = Translate($) .\r\n" +
		"        |\r\n" +
		"            WHEN NotificationStereoType . AddEventKind($) .\r\n" +
		"        |\r\n" +
		"            SUPERVISOR . Supervisor = MakeLong(1) .\r\n" +
		"        |\r\n" +
		"            ONCE . Once = MakeLong(1) .\r\n" +
		"        |\r\n" +
		"            '{' CommandSequence . Action = $ . '}'\r\n" +
		"        }\r\n" +
		"    ") ]

	public class TaskTriggerCommand : TaskCommand, ICommandWithResult, ICommandBase
		{
		public object Action;
		public object Source;
		public object Supervisor;
		public object Once;

		/// <summary>
		/// Named in the grammar's WHEN clause; appends without checking for duplicates, so two WHEN
		/// clauses give two entries.
		/// </summary>
		void AddEventKind (StereoType argument)
			=> EventKinds.Add (argument);

		public List<StereoType> EventKinds = new List<StereoType> ();
		}
	}
