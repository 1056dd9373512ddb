using System;
using System.Text;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Publication;
using Common;

namespace QUASADEX.Commands.Logging
{
	/// <summary>
	/// Superclass of all file and log diagnostic commands
	/// </summary>
	[HelpGroup("Diagnostics")]
    public abstract class DiagnosticCommand : ICommandBase
	{
	}

	/// <summary>
	/// Dumps the binary encoded representation of a Basic Encoding Rule encoded
	/// file in hexadecimal representation with a BER breakdown of the content
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        (
            FILE NamespacePathSpecifier . Argument = $ .
        |
            FROM ICommandWithResult . Argument = $ .
        |
            identifier-with-suffix . Argument = Translate($) .
        )
    ")]
	public class BerDumpCommand : DiagnosticCommand
	{
		/// <summary>
		/// FILE, FROM and the bare identifier are mutually exclusive; exactly one sets Argument.
		/// </summary>
		public Object Argument;
	}

    /// <summary>
    /// Applies a transformation to the namespace content indicated by the 
    /// argument prior to rendering it for the user
    /// </summary>
    [SyntaxSpecificationAttribute(@"
        {
            '{' CommandSequence . Argument = $ . '}'
        |
            FORMAT ContentType . ContentType = $ .
        }
    ")]
    public class DecodeCommand : DiagnosticCommand
    {
        public Object Argument;
        /// <summary>
        /// The braces allow a repeated FORMAT, where the last one wins.
        /// </summary>
        public Object ContentType;
    }

	/// <summary>
	/// Contains the binary content for a namespace object including the
	/// hexadecimal data combined with a character-by-character representation
	/// of the binary data
	/// </summary>
	[HtmlConverter("LogItemToHtmlConverter")]
	public class HexDumpResult
	{
		public Byte[] Content;
		public String SourceURI;
	}

	/// <summary>
	/// Outputs a hexadecimal dump of the source and its character translation
    /// to the current interactor
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        (
            FILE NamespacePathSpecifier . Argument = $ .
        |
            FROM ICommandWithResult . Argument = $ .
        |
            identifier-with-suffix . Argument = Translate($) .
        )
        {
            OFFSET ExpressionSyntax . Offset = $ .
        |
            LENGTH ExpressionSyntax . Count = $ .
        |
            FORMAT LabelSyntax . Format = $ .
        }
    ")]
	public class HexDumpCommand : DiagnosticCommand
	{
		public Object Argument;
		/// <summary>
		/// Offset and Count hold unevaluated expressions here.
		/// </summary>
		public Object Offset;
		public Object Count;
		public Object Format;
	}

	/// <summary>
	/// Superclass of all log command
	/// </summary>
	public abstract class LogCommand : DiagnosticCommand
	{
	}

	/// <summary>
	/// Forwards local log events to an external logging service or database
	/// </summary>
	[SyntaxSpecificationAttribute(@"
        [
            GLOBAL . IsGlobal = 1 .
        ]
        (
            identifier-with-suffix . Destination = Translate($) .
        |
            LogForwardingServiceSpecifier . Service = $ .
            general-string . Destination = $ .
        |
            ICommandWithLogHandleResult . Destination = $ .
        |
            ICommandWithDatabaseResult . Destination = $ . 
        )
    ")]
	public class LogForwardCommand : LogCommand, ICommandWithResult
	{
		/// <summary>
		/// No grammar clause sets Source.
		/// </summary>
		public Object Source;
		public Object Destination;
		/// <summary>
		/// Assigned only in the alternative that pairs a service with a string destination;
		/// otherwise it stays null.
		/// </summary>
		public LogForwardingServiceSpecifier Service;
		/// <summary>
		/// GLOBAL is optional and stores 1, becoming true; without it the flag is false.
		/// </summary>
		public Boolean IsGlobal;
	}

    /// <summary>
    /// An entry in a log
    /// </summary>
    [SerializationSyntax(0x0015)] // 21
    [HtmlConverter("LogItemToHtmlConverter")]
    public class LogItem
    {
        [SerializationSyntax(1)]
        public String EventCode;

        [SerializationSyntax(2)]
        public DateTime EventTime;

        [SerializationSyntax(3)]
        public String Severity;

        [SerializationSyntax(4)]
        public String Header;

        [SerializationSyntax(5)]
        public LogItemBody[] Body;

        /// <summary>
        /// Sequence is separate from EventTime, so entries with equal timestamps can still be
        /// ordered.
        /// </summary>
        [SerializationSyntax(6)]
        public Int64 Sequence;

        [SerializationSyntax(7)]
        public String Application;

        [SerializationSyntax(8)]
        public String MachineName;

        [SerializationSyntax(9)]
        public String ProcessIdentifier;
    }
}
