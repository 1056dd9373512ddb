/*
 * Prepare command whose grammar mixes list and single-value clauses. CAPTURE and WITH take comma
 * lists appended to Captures and Actions, while EXECUTABLE, IN, requisites, STRICT and ISOLATE
 * each set one field. STRICT and ISOLATE store MakeLong(1) rather than a bool.
 */
using System;
using System.Collections.Generic;
using Common;
using QUASADEX.StereoTypes.Testing;
using QUASADEX.Commands.Testing.Parameters;
using QUASADEX.Commands.Testing.Results;

namespace QUASADEX.Commands.Testing
	{
	[ SyntaxSpecification (
		"\r\n" +
		"\r\n" +
		"        Capture = \r\n" +
		"            (\r\n" +
		"                identifier-with-suffix . AddCapture($) .\r\n" +
		"            |\r\n" +
		"                TestCaptureLocator . AddCapture($) .\r\n" +
		"            )\r\n" +
		"            ;\r\n" +
		"\r\n" +
		"        Action =\r\n" +
		"            LabelSyntax . AddAction($) .\r\n" +
		"            ;\r\n" +
		"\r\n" +
		"        {\r\n" +
		"            EXECUTABLE NamespacePathSpecifier . ExecutableLocation = $ .\r\n" +
		"        |\r\n" +
		"            CAPTURE Capture { ',' Capture }\r\n" +
		"        |\r\n" +
		"            TestRequisites . Requisites = $ .\r\n" +
		"        |\r\n" +
		"            STRICT . Strict = MakeLong(1) .\r\n" +
		"        |\r\n" +
		"            ISOLATE . Isolate = MakeLong(1) . \r\n" +
		"        |\r\n" +
		"            WITH Action { ',' Action }\r\n" +
		"        |\r\n" +
		"            IN NamespacePathSpecifier . TestDirectory = $ .\r\n" +
		"        }\r\n" +
		"    ") ]
	
	public class TestPrepareCommand : Abstract.TestCommand, ICommandBase, ICommandWithResult
		{
		/// <summary>
		/// Each capture is either an identifier or a TestCaptureLocator, so the list is typed
		/// object.
		/// </summary>
		public List<object> Captures = new List <object> ();
		public List<object> Actions = new List<object> ();
		/// <summary>
		/// Holds one TestRequisites object by assignment, not append, so a later requisites clause
		/// would replace an earlier one.
		/// </summary>
		public object Requisites;
		public object Strict;
		public object ExecutableLocation;
		public object Isolate;
		public object TestDirectory;

		/// <summary>
		/// Named by the grammar's Capture rule; appends in parse order and keeps duplicates.
		/// </summary>
		void AddCapture (object argument)
			=> Captures.Add (argument);

		void AddAction (object argument)
			=> Actions.Add (argument);
		}

	}
