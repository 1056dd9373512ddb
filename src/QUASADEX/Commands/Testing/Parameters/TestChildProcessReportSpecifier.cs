/*
 * Report specifier subtype with an empty syntax specification and no members of its own.
 */
using Common;
using Cf = QUASADEX;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Commands.Testing.Parameters
	{
	[ SyntaxSpecification ]
	public class TestChildProcessReportSpecifier : TestReportSpecifier
		{
		}

	}
