/*
 * Test run command built from repeatable clauses: REPEAT, CAPTURE, REQUISITE or REQUISITES, and
 * REPORT each set one field, while every filter clause appends to Filters through the chainable
 * With methods. REQUISITE and REQUISITES are interchangeable, both assigning Requisites.
 */
using System.Collections.Generic;
using Common;
using Cf = QUASADEX;
using QUASADEX.StereoTypes.Testing;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Commands.Testing;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Testing.Abstract;
using QUASADEX.Commands.Testing.Filters;
using QUASADEX.Commands.Testing.Parameters;
using QUASADEX.Commands.Storage.Parameters;

namespace QUASADEX.Commands.Testing
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        {\r\n" +
		"            REPEAT ExpressionSyntax . Repeat = $ .\r\n" +
		"        |\r\n" +
		"            CAPTURE \r\n" +
		"            (\r\n" +
		"                identifier-with-suffix . Capture = $ .\r\n" +
		"            |\r\n" +
		"                TestCaptureLocator . Capture = $ .\r\n" +
		"            )\r\n" +
		"        |\r\n" +
		"            REQUISITE TestRequisites . Requisites = $ .\r\n" +
		"        |\r\n" +
		"            REQUISITES TestRequisites . Requisites = $ .\r\n" +
		"        |\r\n" +
		"            REPORT TestReportSpecifier . Report = $ .\r\n" +
		"        |\r\n" +
		"            FILTER TestFilter . WithFilter($) .\r\n" +
		"        |\r\n" +
		"            METHOD TestMethodFilter . WithFilter($) .\r\n" +
		"        |\r\n" +
		"            CLASS TestClassFilter . WithFilter($) .\r\n" +
		"        |\r\n" +
		"            ASSEMBLY TestAssemblyFilter . WithFilter($) .\r\n" +
		"        |\r\n" +
		"            PENDING . WithPendingFilter() .\r\n" +
		"        |\r\n" +
		"            FAILED . WithFailedFilter() .\r\n" +
		"        |  \r\n" +
		"            general-string . WithWildcardFilter(MakeString($)) .\r\n" +
		"        }\r\n" +
		"    ") ]
	
	public class TestRunCommand : Abstract.TestCommand, ICommandBase, ICommandWithResult
		{
		/// <summary>
		/// Kept in clause order; for example METHOD with a string and then FAILED gives a
		/// TestMethodFilter followed by a TestFailedFilter.
		/// </summary>
		public List<TestFilter> Filters = new List <TestFilter> ();
		/// <summary>
		/// Holds the parsed REPEAT expression as an object, not a count.
		/// </summary>
		public object Repeat;
		/// <summary>
		/// Either an identifier or a TestCaptureLocator, as in the list command.
		/// </summary>
		public object Capture;
		public object Requisites;
		public object Report;

		/// <summary>
		/// Appends the filter and returns this for chaining; there is no duplicate check.
		/// </summary>
		public TestRunCommand WithFilter (TestFilter argument)
			{
			Filters.Add (argument);
			return this;
			}

		/// <summary>
		/// Wraps a bare general-string clause in a new TestWildcardFilter.
		/// </summary>
		public TestRunCommand WithWildcardFilter (string argument)
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestWildcardFilter (argument));

		/// <summary>
		/// Each call adds a fresh argument-less status filter instance.
		/// </summary>
		public TestRunCommand WithPendingFilter ()
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestPendingFilter ());

		public TestRunCommand WithFailedFilter ()
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestFailedFilter ());
		}
	}
