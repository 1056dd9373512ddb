namespace Common.ParserFramework.Syntax
{
	/// <summary>
	/// Represents a suffix in a production definition.
	/// A suffix #x is always specified by a referenced production.
	/// </summary>
	internal abstract class Suffix : ISuffixInfo
	{
		/// <summary>
		/// The reference whose definition the suffix belongs to; it is set once, in the
		/// constructor.
		/// </summary>
		private DefinitionReference _left;

		protected Suffix(DefinitionReference left)
		{
			_left = left;
		}

		/// <summary>
		/// Gets the definition that defines the suffix in the current context.
		/// </summary>
		public Definition Definition
		{
			get
			{
				// Read through the reference at each access, so it reflects whatever the reference
				// currently resolves to.
				return _left.Definition;
			}
		}

		public DefinitionReference Left
		{
			get { return _left; }
		}

		/// <summary>
		/// A null value of Right of a suffix indicates the special suffix
		/// of the current left reference-definition. The value may be specified - has
		/// to if the suffix is non-null - to implement the extender pattern: in a production,
		/// there may be a rule that defines the combination of A B, where B is a suffix.
		/// If defining this suffix with a right non-null value, then the suffix itself can either
		/// be handled to produce B or to combine A B. This is the simple expansion pattern.
		/// </summary>
		public virtual Production Right
		{
			get
			{
				// A bare suffix has no right-hand part; subclasses such as ExtensionSuffix
				// override this.
				return null;
			}
		}
	}
}
