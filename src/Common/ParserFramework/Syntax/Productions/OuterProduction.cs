/*
 * Wraps a production between a Start and a Stop delimiter, and names it after its definition's key
 * when one is set.
 */
#region using

using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Productions {

	public class OuterProduction : DerivedProduction {

		internal Start Start { get; private set; }
		internal Stop Stop { get; private set; }

		public Definition Definition { get; internal set; }

		public override string Name {
			get {
				// Example: with key Expr, the name is "[Expr]" followed by the base name.
				if (null == Definition) {
					return base.Name;
				} else {
					return "[" + Definition.Key + "]" + base.Name;
				}
			}
		}

		public OuterProduction(Production inner) {
			Start = new Start();
			Stop = new Stop();

			new Sequence(Start, new Sequence(inner, Stop));

			Inner = inner;
		}

		internal OuterProduction(Start start, Production inner, Stop final) {
			// A null inner becomes Empty, so the wrapped content is never null.
			if (null == inner) {
				inner = new Empty();
			}
			new Sequence(start, new Sequence(inner, final));
			Inner = inner;
			Start = start;
			Stop = final;
		}

		public override Production WithNoDelimiters() {
			// Drops the Start and Stop delimiters and returns the wrapped production.
			return Inner;
		}

	} // class

} // ns
