/*
 * Test list command assembled by its grammar from repeatable clauses. Listing keywords append to
 * What, filter clauses append filter objects to Filters through the chainable With methods, and
 * CAPTURE, TOP and SKIP each set one field. The With methods are public, so code can build the
 * same command without parsing.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Testing.Filters;
using QUASADEX.Commands.Testing.Parameters;
using QUASADEX.Commands.Testing.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Testing;

namespace QUASADEX.Commands.Testing
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        {\r\n" +
		"            ASSEMBLIES . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            CLASSES . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            SETS . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            METHODS . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            SUMMARY . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            STATUS . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            REQUISITES . AddWhat(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            LOG . AddWhat(MakeString($)) .\r\n" +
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
		"        |\r\n" +
		"            COMPLETED . WithCompletedFilter() .\r\n" +
		"        |  \r\n" +
		"            general-string . WithWildcardFilter(MakeString($)) .\r\n" +
		"        |\r\n" +
		"            CAPTURE \r\n" +
		"            (\r\n" +
		"                identifier-with-suffix . Capture = $ .\r\n" +
		"            |\r\n" +
		"                TestCaptureLocator . Capture = $ .\r\n" +
		"            )\r\n" +
		"        |\r\n" +
		"            TOP ExpressionSyntax . Top = $ .\r\n" +
		"        |\r\n" +
		"            SKIP ExpressionSyntax . Skip = $ .\r\n" +
		"        }\r\n" +
		"    ") ]
	[ CommandSelectionPriority (10) ]

	public class TestListCommand : Abstract.TestCommand, ICommandBase, ICommandWithResult
		{
		// Gets one entry per listing keyword (ASSEMBLIES, CLASSES, SETS, METHODS, SUMMARY, STATUS,
		// REQUISITES, LOG) through AddWhat.
		public List<object> What = new List <object> ();
		// Filters keep the order they were added; for example FAILED followed by the string Foo*
		// yields a TestFailedFilter, then a TestWildcardFilter holding Foo*.
		public List<Abstract.TestFilter> Filters = new List <Abstract.TestFilter> ();
		
		void AddWhat (object argument)
			{
			What.Add (argument);
			}

		// Every filter route funnels here; it appends without deduplication and returns this so
		// calls can chain.
		public TestListCommand WithFilter (Abstract.TestFilter argument)
			{
			Filters.Add (argument);
			return this;
			}

		// Used for a bare general-string clause: the string becomes the argument of a new
		// TestWildcardFilter.
		public TestListCommand WithWildcardFilter (string argument)
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestWildcardFilter (argument));

		// Status shortcuts build argument-less filters; each call adds a new instance, so
		// repeating PENDING adds two.
		public TestListCommand WithPendingFilter ()
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestPendingFilter ());

		public TestListCommand WithFailedFilter ()
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestFailedFilter ());

		public TestListCommand WithCompletedFilter ()
			=> WithFilter (new QUASADEX.Commands.Testing.Filters.TestCompletedFilter ());

		// Set by CAPTURE from either an identifier or a TestCaptureLocator, hence typed object.
		public object Capture;
		// TOP and SKIP store the parsed expression objects, not int counts as in
		// TestListParameters.
		public object Top;
		public object Skip;
		}
	}
