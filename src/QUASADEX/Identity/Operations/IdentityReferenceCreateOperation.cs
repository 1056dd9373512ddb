/*
 * Turns each argument of an identity-reference-create command into an identity reference by
 * unwrapping it layer by layer until it either is a reference or can be handed to the security
 * converter. Execute walks the node's arguments in order and adds one converted entry per argument
 * to Results. It then passes that list to NormalizeResults. WithNode must be called before
 * Execute, because Execute reads Node.Arguments directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Converter.Rules;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Operations;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Operations
{
    internal class IdentityReferenceCreateOperation : IdentityOperation
    {
		protected IdentityReferenceCreateCommand Node { get; private set; }
		/// <summary>
		/// Filled only by Execute and never cleared, so a second Execute on the same instance
		/// appends to the entries of the first.
		/// </summary>
		protected List<Object> Results { get; }

		public IdentityReferenceCreateOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal) 
        {
            Results = new List<Object>();
        }

        public IdentityReferenceCreateOperation WithNode(IdentityReferenceCreateCommand node)
        {
            Node = node;
            return this;
        }
        public Object Execute()
        {

            foreach (var argument in Node.Arguments)
            {
                Results.Add(ConvertToIdentityReference(argument));
            }

			return NormalizeResults(Results);

        }

        private IIdentityReference ConvertToIdentityReference(Object argument)
        {

            IIdentityReference result = null;

            // Each pass replaces argument with one unwrapped layer, and the loop ends only when a
            // reference is found or the final branch converts and breaks. For example, a label
            // around an expression whose value is a variable identifier goes label to expression
            // value to variable extraction, then to a reference or the converter.
            while( result == null )
            {

                if (argument is IIdentityReference identityReference)
                {
                    result = identityReference;

                } 
                else if ( argument is LabelSyntax label )
                {

                    argument = label.Argument;

                }
                else if ( argument is ExpressionSyntax expression)
                {
                    argument = expression.Value;

                    // Asset and variable identifiers are left as they are so the later branches
                    // can extract them; any other expression value is flattened to a string.
                    if (!(argument is IAssetOrVariableIdentifier))
                    {
                        argument = ExpressionConverter.ConvertToString(EC, argument);
                    }


                }
                else if ( argument is IVariableIdentifier variableIdentifier)
                {
                    argument = new VariableExtractionConversionRule().Apply(EC,argument);
                } 
                else if ( argument is IAssetIdentifier assetIdentifier)
                {
                    // Asset identifiers are extracted with IGroupHandle as the only accepted type.
                    argument = new AssetIdentifierMultiExtractionRule(new[] { typeof(IGroupHandle) }).Apply(EC, argument);
                }
                else
                {
                    // Fallback for every value not matched above; the break leaves the loop even
                    // when the converter returns null, so a null entry can reach Results.
                    result = SecurityConverter.ConvertToIdentityReference(EC, argument);
                    break;
                }

            }

            return result;

        }


    }
}
