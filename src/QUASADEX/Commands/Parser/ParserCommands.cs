/*
 * Parser command types: an empty abstract ParserCommand base and data carriers for composing URIs,
 * acquiring a parser, binding or querying a source, and parsing text or a URI. Only
 * ParseTextCommand and ParseUriCommand carry grammar attributes; the others are filled in code.
 * ParseUriCommand collects FOR labels through WithVisualConstraint, which creates its list lazily.
 */
using Common; using System;
using System.Collections.Generic;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Network;
using Common.Logging;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Parser;
using QUASADEX.Commands.Namespace;

namespace QUASADEX.Commands.Parser
{
    public class ComposeUriCommand : ParserCommand, ICommandWithResult
    {
        public object Container;

        /// <summary>
        /// Starts empty, so a URI with no suffix parts has an empty list.
        /// </summary>
        public List<string> Suffix = new List<string>();
    }

    public class ParserAcquireCommand : ParserCommand
    {
        public bool ValidateOnly;
    }

    public abstract class ParserCommand : QUASADEX.Commands.ICommandBase
    {
    }

    public class ParserSourceBindCommand : ParserCommand
    {
        public object Result;
        public object ContentType;  // Only text/xml now supported.
        public string Text;
        public object Tokens;       // A TokenStreamFile
    }

    public class ParserSourceQueryCommand : ParserCommand
    {
        public object Result;
    }

    [SyntaxSpecification(@"
        quoted-string . CommandText = $ .
    ")]
    public class ParseTextCommand : ParserCommand, QUASADEX.Interfaces.ICommandWithCommandResult
    {
        public object CommandText;
        public object WantSequence;
        public object BaseURI;

        public ParseTextCommand()
        {
        }

        /// <summary>
        /// Builds the command in code; WantSequence and BaseURI stay null.
        /// </summary>
        public ParseTextCommand(string text)
        {
            CommandText = text;
        }
    }

    [SyntaxSpecification(@"
        ExpressionSyntax . URL = $ .
        {
            FOR LabelSyntax . WithVisualConstraint($) .
        }
    ")]
    public class ParseUriCommand : ParserCommand, ICommandWithResult
    {
        public object Format;       // Must be numeric for container selection

        #region - - - By Syntax Matching

        public object URL;

        public List<object> Constraints;

        public ParseUriCommand WithVisualConstraint(object argument)
        {
            // Constraints stays null until the first FOR clause; after that each call appends and
            // returns this for chaining.
            Constraints = Constraints ?? new List<object>();

            Constraints.Add(argument);

            return this;
        }
		#endregion
	}
}
