/*
 * Schedule command whose grammar fills six untyped fields from keyword clauses. Two routes fill
 * Action (a braced command sequence or COMPONENT), and three routes fill RepeatCount. Constants
 * come from MakeLong, so the fields hold whatever objects that produces rather than typed numbers.
 */
using Common;

namespace QUASADEX.Commands.Task
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        {\r\n" +
		"            INTERVAL ExpressionSyntax . Interval = $ .\r\n" +
		"        |\r\n" +
		"            '{' CommandSequence . Action = $ . '}'\r\n" +
		"        |\r\n" +
		"            COMPONENT ComponentSpecifier . Action = $ .\r\n" +
		"        |\r\n" +
		"            ONCE . RepeatCount = MakeLong(1) .\r\n" +
		"        |\r\n" +
		"            LABEL LabelSyntax . Label = $ .\r\n" +
		"        |\r\n" +
		"            REPEAT \r\n" +
		"            (\r\n" +
		"                NEVER . RepeatCount = MakeLong(1) .\r\n" +
		"            |\r\n" +
		"                FOREVER . RepeatCount = MakeLong(0) .\r\n" +
		"            |\r\n" +
		"                ExpressionSyntax . RepeatCount = $ .\r\n" +
		"            )\r\n" +
		"        |\r\n" +
		"            ERROR\r\n" +
		"            (\r\n" +
		"                RETRY . RetryCount = MakeLong(-1) .\r\n" +
		"            )\r\n" +
		"        |\r\n" +
		"            START\r\n" +
		"            (\r\n" +
		"                NOW . Start = MakeLong(0) .\r\n" +
		"            |\r\n" +
		"                ExpressionSyntax . Start = $ . \r\n" +
		"            )\r\n" +
		"        }\r\n" +
		"    ") ]

	public class TaskScheduleCommand : TaskCommand, ICommandWithResult, ICommandBase
		{
		public object Interval;
		public object Action;
		/// <summary>
		/// ONCE and REPEAT NEVER both store MakeLong(1), REPEAT FOREVER stores MakeLong(0), and
		/// REPEAT followed by an expression stores that expression.
		/// </summary>
		public object RepeatCount;
		/// <summary>
		/// Only ERROR RETRY sets this, to MakeLong(-1).
		/// </summary>
		public object RetryCount;
		/// <summary>
		/// START NOW stores MakeLong(0); otherwise START stores the parsed expression.
		/// </summary>
		public object Start;
		public object Label;
		}
	}
