using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Server.Handlers
	{
	/// <summary>
	/// Represents a handler that executes user-defined code on each HTTP(S) request.
	/// </summary>
	[SyntaxSpecification(@"
        RuntimeTypeReference . HandlerTypeRef = $ .
        [
            PARAMETERS NameValueDictionarySyntax . Parameters = $ .
        ]
    ")]
	public class GenericHandlerFactory : HttpHandlerFactory
        {
		/// <summary>
		/// Returns the value specified when the factory was constructed.
		/// </summary>
		public object HandlerTypeRef;


		/// <summary>
		/// Returns the value specified when the factory was constructed.
		/// </summary>
		public NameValueDictionarySyntax Parameters;
		}
	}
