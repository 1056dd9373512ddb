/*
 * Defines two protected-value forms: one reads a file path into Location, the other takes either a
 * command's result or a literal string into Source.
 */
using QUASADEX.Attributes;
using Common;
using System.Diagnostics.CodeAnalysis;
namespace QUASADEX.Commands.Security.Protection
{
	[SyntaxSpecification(@"
        NamespacePathSpecifier . Location = $ .
    ")]
	public class ProtectedFileValue : QUASADEX.Language.Abstract.IProtectedValue
	{
		public object Location;
	}

	[SyntaxSpecification(@"
        {
            FROM ICommandWithResult . Source = $ .
        |
            general-string . Source = $ .
        }
    ")]
	public class ProtectedStringValue : QUASADEX.Language.Abstract.IProtectedValue
	{
		public object Source;
	}
}
