/*
 * Defines a capture locator whose grammar parses one database specifier into a field of this
 * class.
 */
using Cf = QUASADEX;
using Common;
using QUASADEX.Commands.Testing.Parameters;
using StorageCommon = QUASADEX.Commands.Storage.Parameters;

namespace QUASADEX.Commands.Testing.Parameters
	{
	/// <summary>
	/// A single database specifier is required.
	/// </summary>
	[ SyntaxSpecification (
		"\r\n" +
		"        DatabaseSpecifier . Argument = $ .\r\n" +
		"    ") ]

	public class TestDatabaseCaptureLocator : TestCaptureLocator
		{
		/// <summary>
		/// Holds the parsed specifier as a plain object, null until parsing assigns it.
		/// </summary>
		public object Argument;
		}
	}
