/*
 * Declares a namespace condition that only carries one namespace path, parsed into Argument by its
 * grammar; no evaluation happens in this class.
 */
using Common;
using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

using QUASADEX.Commands.Database;
using QUASADEX.Commands.Namespace.Abstract;

namespace QUASADEX.Commands.Namespace.Conditions
{
	[SyntaxSpecification(@"
        NamespacePathSpecifier . Argument = $ .
    ")]
	/*****************************************************************************************/
	public class NamespaceCanShareCondition : NamespaceCondition
	{
		/*****************************************************************************************/
		public object Argument;
	}	
}
