/*
 * Marks its inner production as matched zero or one times, and writes it back as the inner text
 * inside square brackets.
 */
using Common.Tokenization;

namespace Common.ParserFramework.Syntax.Productions
{
	class Conditional : Multiplicity
	{
		public override int MinimumCount
		{
			get { return 0; }
		}

		public override int MaximumCount
		{
			get { return 1; }
		}

		public Conditional(Production inner) : base(inner)
		{
		}

		internal override void WriteTo(TokenWriter writer)
		{
			writer.Write("[ ");
			base.WriteTo(writer);
			writer.Write(" ]");
		}
	}
}
