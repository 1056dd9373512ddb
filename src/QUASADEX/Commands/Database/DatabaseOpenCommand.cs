/*
 * Parses a database open command and stores it in the fields below. The locator comes from exactly
 * one of four alternatives: a quoted string, a translated identifier, a configuration parameter
 * reference or an endpoint descriptor. After it, WITH SCHEMA and LABEL clauses may follow in any
 * order.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Platform.Specifiers;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        (
            quoted-string . Locator = MakeString($) .
        |
            identifier-with-suffix . Locator = Translate($) .
        |
            CONFIGURATION general-string . WithConfigurationParameterReference($) .
        |
            ENDPOINT DatabaseEndPointDescriptor . Locator = $ .
        )
        {
            WITH SCHEMA RuntimeTypeReference . WithSchema($) .
        |
            LABEL LabelSyntax . Label = $ .
        }
    ")]
    public class DatabaseOpenCommand : DatabaseCommand, ICommandWithDatabaseResult
    {
        public object Locator;

        public object Label;

        /// <summary>
        /// Replaces Locator with a ConnectionStringParameterIdentifier that records only the
        /// parameter name. It returns this so calls can be chained.
        /// </summary>
        public DatabaseOpenCommand WithConfigurationParameterReference(string pname)
        {
            this.Locator = new ConnectionStringParameterIdentifier() { Name = pname };

            return this;
        }

        /// <summary>
        /// Appends to Schemas, so several WITH SCHEMA clauses all accumulate.
        /// </summary>
        public DatabaseOpenCommand WithSchema(object argument)
        {
            this.Schemas.Add(argument);

            return this;
        }

        /// <summary>
        /// Initialized inline, so WithSchema can add without a null check.
        /// </summary>
        public List<object> Schemas = new List<object>();
    }
}
