/*
 * Identifies content by an identifier and a scope. The grammar reads a label into Identifier and
 * assigns each SCOPE clause to Scope, so a later SCOPE clause overwrites an earlier one.
 */
using System.Security.Cryptography;
using QUASADEX.Attributes;
using QUASADEX.Serialization;
using Common;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Publication.Elements
	{
	/// <summary>
	/// Represents the type of content and provider of public, insightful and actionable information. 
	/// </summary>
	[SyntaxSpecification(@"
        LabelSyntax . Identifier = $ .
        {
            SCOPE general-string . Scope = $ .
        }
    ")]
	[SerializationSyntax(SyntaxIdentifier.LogicalContentKeyElement)]
	public class LogicalContentKeyElement : PublicationElement
		{
		#region Public Fields

		[SerializationSyntax(1)]
		public object Identifier;
		[SerializationSyntax(2)]
		public string Scope;

		#endregion Public Fields

		#region Public Constructors

		public LogicalContentKeyElement()
			{
			}

		/// <summary>
		/// Builds the element in code rather than by parsing, storing the binary identifier in the
		/// untyped Identifier field.
		/// </summary>
		public LogicalContentKeyElement(string scope, BinaryIdentifier id)
			{
			Identifier = id;
			Scope = scope;
			}
		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Yields LogicalContentKeyElement(x) for an identifier whose ToString is x, or
		/// LogicalContentKeyElement() when Identifier is null.
		/// </summary>
		public override string ToString() => GetType().Name + "(" + Identifier?.ToString() + ")";

		#endregion Public Methods
		}
	}
