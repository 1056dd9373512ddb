/*
 * Capture locator whose grammar fills Anchor, Catalog after ON and Actor after AS from braced
 * alternatives; each field stays null if its clause is absent.
 */
using Common;
using Cf = QUASADEX;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Commands.Testing.Parameters
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        {\r\n" +
		"            Anchor . Anchor = $ .\r\n" +
		"        |\r\n" +
		"            ON CatalogSpecifier . Catalog = $ .\r\n" +
		"        |\r\n" +
		"            AS IdentitySpecifier . Actor = $ .\r\n" +
		"        }\r\n" +
		"    ") ]

	public class TestCatalogCaptureLocator : TestCaptureLocator
		{
		public object Actor;
		public object Anchor;
		public object Catalog;
		}

	}
