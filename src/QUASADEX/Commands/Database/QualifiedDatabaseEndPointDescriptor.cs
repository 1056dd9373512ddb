/*
 * Describes a database endpoint. A service specifier is required. SERVER, SOURCE, CATALOG and
 * PARAMETERS may follow in any order, and a repeated label clause overwrites the earlier value.
 * OriginalConnectionString is not set by this grammar.
 */
using System.Collections.Generic;
using Common;
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        DatabaseServiceSpecifier . Service = $ .
        {
            SERVER LabelSyntax . Server = $ .
        |
            SOURCE LabelSyntax . DataSource = $ .
        |
            CATALOG LabelSyntax . CatalogName = $ .
        |
            PARAMETERS NameValueDictionarySyntax . WithParameters($) .
        }
    ")]
    [HtmlConverter("DatabaseToHtmlConverter")]
    public class QualifiedDatabaseEndPointDescriptor : DatabaseEndPointDescriptor
    {
        public DatabaseServiceSpecifier Service;

        /// <summary>
        /// Initialized inline, yet WithParameters still guards against null in case the field was
        /// reassigned.
        /// </summary>
        public List<KeyValuePairSyntax> Parameters = new List<KeyValuePairSyntax>();

        public object Server;

        public object CatalogName;

        public object DataSource;

        public string OriginalConnectionString;

        /// <summary>
        /// Appends every pair from p, so repeated PARAMETERS clauses accumulate. A repeated key is
        /// kept as a separate pair, not merged. A null p throws on p.Pairs.
        /// </summary>
        public QualifiedDatabaseEndPointDescriptor WithParameters(NameValueDictionarySyntax p)
        {
            this.Parameters = this.Parameters ?? new List<KeyValuePairSyntax>();

            this.Parameters.AddRange(p.Pairs);

            return this;
        }
    }
}
