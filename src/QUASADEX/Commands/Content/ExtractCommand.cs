/*
 * Extraction request. The syntax takes a source from a namespace path, from another command's
 * result or from a translated identifier, followed by any number of rules and a REQUIRED flag.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Content
{
	[Common.SyntaxSpecificationAttribute("\r\n        (\r\n            NamespacePathSpecifier . Source = $ .\r\n        |\r\n            FROM ICommandWithResult . Source = $ .\r\n        |\r\n            identifier-with-suffix . Source = Translate($) .\r\n        )\r\n        {\r\n            ExtractParameter . WithRule($) . \r\n        |\r\n            REQUIRED . Required = 1 .\r\n        }\r\n    ")]
	public class ExtractCommand : QUASADEX.Commands.Content.ContentCommand, QUASADEX.Commands.ICommandWithResult, QUASADEX.Commands.ICommandBase, QUASADEX.Language.Abstract.IExpressionFactor
	{
		public object Source;

		/// <summary>
		/// REQUIRED sets this to 1; otherwise it is 0.
		/// </summary>
		public int Required;
        
        /// <summary>
        /// Appends one rule in parse order and returns this for chaining.
        /// </summary>
        public QUASADEX.Commands.Content.ExtractCommand WithRule(QUASADEX.Commands.Content.Parameters.ExtractParameter rule)
		{
			this.Rules.Add(rule);
			return this;
		}

		/// <summary>
		/// Initialized inline, so WithRule can add a rule without a null check.
		/// </summary>
		public System.Collections.Generic.List<QUASADEX.Commands.Content.Parameters.ExtractParameter> Rules = new System.Collections.Generic.List<QUASADEX.Commands.Content.Parameters.ExtractParameter>();
	}
}
