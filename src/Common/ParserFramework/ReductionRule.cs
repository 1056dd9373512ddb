namespace Common.ParserFramework
{
	/// <summary>
	/// One shift-reduce step: a rule looks at the right end of a reduction stack and the lookahead,
	/// and returns true when it changed the stack.
	/// </summary>
	public abstract class ReductionRule
	{
		/// <summary>
		/// Stack indexes of the top item and the two below it.
		/// </summary>
		protected const int Back = -1, TwoBack = -2, ThreeBack = -3;

		public virtual string Name
		{
			get { return GetType().Name; }
		}

		public abstract bool Apply(ReductionStack s, object la);

		public override string ToString()
		{
			return Name;
		}
	}
}
