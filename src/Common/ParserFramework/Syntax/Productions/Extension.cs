using System;
using Common.Tokenization;

namespace Common.ParserFramework.Syntax.Productions
{
	/// <summary>
	/// An extension is a definition within a production, using another definition
	/// on the left hand side and defining all combinations of a production element
	/// with any of those in the extended definition. This instantiates an extender
	/// pattern, allowing predecessor tokens to initialise it, resulting in the right hand
	/// side of the extenion's production. For correct association, the corresponding
	/// type must be provided that specifies the relationship between the definition and
	/// the value class to which it belongs in context. This is required to associate
	/// definitions with semantic types according to the narration of the parser.
	/// </summary>
	internal sealed class Extension : Production
	{
		public Type ClassType
		{
			get;
			private set;
		}

		//
		// Left hand side reference.
		//
		public DefinitionReference Left
		{
			get;
			private set;
		}

		//
		// Right hand side negotiates to follow the left hand side of the extension.
		//
		public Production Right
		{
			get;
			private set;
		}

		//
		// Overridden.
		//
		public override string Name
		{
			get
			{
				// The class type is added to the name so extensions over different types can be
				// told apart, e.g. "<Extension:R4>[Expr]".
				return base.Name + "[" + ClassType.Name + "]";
			}
		}

		public Extension(Type definedby, DefinitionReference dref, Production right)
		{
			ClassType = definedby;
			Left = dref;
			Right = right;
		}

		//
		// Overridden
		//
		internal override void SearchPrefixes(PrefixSearch search)
		{
			// Prefixes come only from the right part; the left reference is already matched before
			// the extension applies.
			search.AddPrefixes(this, Right);
		}

		//
		// Overridden.
		//
		internal override void WriteTo(TokenWriter writer)
		{
			writer.Write("<" + ClassType.Name + ">");

			// The right part may be null, in which case only the type name is written.
			if (Right != null)
			{
				writer.Write(" ");
				Right.WriteTo( writer );
			}
		}
	}
}
