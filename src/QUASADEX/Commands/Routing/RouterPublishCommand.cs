/*
 * Describes publishing services through a router. Repeatable clauses set target, network, actor,
 * router and keywords, and a later clause of the same kind overwrites the earlier one. SERVICE
 * accepts one specifier or a parenthesized comma list, and each specifier is appended to Services.
 */
using System.Collections.Generic;
using QUASADEX.Language.Syntax;
using Common;

namespace QUASADEX.Commands.Routing
	{
	[SyntaxSpecification(@"

        Service = ServiceSpecifier . AddSpecifier($) .
        ;

        ServiceList = Service { ',' Service }
        ;

        {
            TARGET ExecutionTargetSpecifier . Target = $ . 
        |
            ON ExpressionSyntax . Network = $ . 
        |
            AS IdentitySpecifier . Actor = $ .
        |
            VIA identifier-with-suffix . Router = Translate($) .
        |
            KEYWORD KeywordCollection . Keywords = $ .
        |
            SERVICE 
            (
                 Service
            |
                '(' ServiceList ')'
            )
        }
    ")]
	public class RouterPublishCommand : RouterCommand
        {
        #region Public Fields

        public object Actor;

        public object Router;

        public object Target;

        public object Network;

        /// <summary>
        /// No grammar clause assigns ServiceIdentifier, so it stays null unless set in code.
        /// </summary>
        public string ServiceIdentifier;

        public object Keywords;

        public List<ServiceSpecifier> Services = new List<ServiceSpecifier>();

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// Code-side counterpart of AddSpecifier for building the command fluently.
        /// cmd.WithService(a).WithService(b) leaves Services as [a, b].
        /// </summary>
        public RouterPublishCommand WithService(ServiceSpecifier specifier)
            {
            Services.Add(specifier);
            return this;
            }

        private void AddSpecifier(ServiceSpecifier spec)
			{
			Services.Add(spec);
			}

		#endregion Public Methods
		}
	}
