/*
 * Parses a set of contingent settings in which every clause is optional and may appear in any
 * order, since the grammar wraps them all in braces. Each clause writes one field, and a field
 * stays null until its clause appears. A repeated scalar clause such as BITNESS overwrites the
 * earlier value. PARAMETERS clauses are the exception: they go through AddParameter, so repeated
 * clauses accumulate. DISABLE TCP and DISABLE UDP store MakeLong(0) in SupportTCP or SupportUDP.
 * Each field carries its own SerializationSyntax ordinal.
 */
using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Attributes;
using QUASADEX.Commands.Publication;

namespace QUASADEX.Commands.Cube
{
    [SyntaxSpecification(@"
        Attribute = PublicationAttributeElement . AddParameter($) . ; 

        AttributeList = Attribute { ',' Attribute };

        {
            REDUNDANCY ExpressionSyntax . MinimumRedundancy = $ .
        |
            BITNESS ExpressionSyntax . Bitness = $ .
        |
            NOT BEFORE TimeSpecifierSyntax . NotBefore = $ .
        |
            PARAMETERS
            (
                AttributeList
            |
                '(' AttributeList ')'
            )
        |
            VERSION LabelSyntax . Version = $ .
        |
            LEVEL CONSENSUS ExpressionSyntax . ConsensusLevel = $ .
        |
            DISABLE
            (
                TCP . SupportTCP = MakeLong(0) .
            |
                UDP . SupportUDP = MakeLong(0) .
            )
        }
    ")]
    [SerializationSyntax(SyntaxIdentifier.NodeCubeContingentSettings)]
    [HtmlConverter("CubeStatusResultToHtmlConverter")]
    public class CubeContingentSettingsElement : PublicationElement
    {
        [SerializationSyntax(1)]
        public object MinimumRedundancy;

        [SerializationSyntax(2)]
        public object Bitness;

        [SerializationSyntax(3)]
        public object NotBefore;

        [SerializationSyntax(4)]
        public List<object> Parameters;

        [SerializationSyntax(5)]
        public object Version;

        [SerializationSyntax(6)]
        public object ConsensusLevel;

        [SerializationSyntax(7)]
        public object SupportUDP;

        [SerializationSyntax(8)]
        public object SupportTCP;


        /// <summary>
        /// Called from the grammar once per parsed attribute. It creates the list on first use, so
        /// Parameters stays null when no PARAMETERS clause was given. "PARAMETERS a, b" followed by
        /// "PARAMETERS (c)" yields [a, b, c].
        /// </summary>
        protected void AddParameter(object argument)
        {
            this.Parameters = this.Parameters ?? new List<object>();

            this.Parameters.Add(argument);
        }
    }
}
