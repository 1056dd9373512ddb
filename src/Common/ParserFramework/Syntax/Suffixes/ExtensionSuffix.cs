/*
 * A suffix that carries a right-hand production. It is built either from a Sequence's left
 * reference and right part, or from a bare suffix's left reference plus a given production.
 */
using Common.ParserFramework.Syntax.Productions;
using System;

namespace Common.ParserFramework.Syntax.Suffixes
{
	internal class ExtensionSuffix : Suffix
	{
		private Production _right;

		public override Production Right
		{
			get
			{
				return _right;
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException when the sequence's left part is not a
		/// DefinitionReference.
		/// </summary>
		public ExtensionSuffix(Sequence sequence) : base((DefinitionReference)sequence.Left)
		{
			_right = sequence.Right;
		}

		public ExtensionSuffix(Suffix bare, Production right) : base(bare.Left)
		{
			if (_right != null)
				throw new InvalidOperationException();

			_right = right;
		}
	}
}
