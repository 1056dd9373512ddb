/*
 * Capture locator whose grammar reads a NamespacePathSpecifier into Location, kept as an object;
 * Location stays null if never parsed or assigned.
 */
using Common;
using QUASADEX.Commands.Testing.Parameters;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Commands.Testing.Parameters
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        NamespacePathSpecifier . Location = $ .\r\n" +
		"    ") ]

	public class TestFileCaptureLocator : TestCaptureLocator
		{
		public object Location;
		}

	}
