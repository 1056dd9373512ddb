namespace QUASADEX.Language.Syntax
{
    using QUASADEX.Attributes;
    using QUASADEX.Interfaces;
    using QUASADEX.StereoTypes.Language;

    /// <summary>
    /// This represents a literal; e.g. an object with a specific syntax.
    /// Note that booleans are checked for before numerics and quoted strings; 
    /// while numerics are checked for before quoted strings.
    /// </summary>
    [HtmlConverter]
    public abstract class LiteralSyntax : ConstantSyntax, IObjectWithStereoType
    {
        /// <summary>
        /// The raw source text of the literal; derived classes parse it only when a runtime value
        /// is needed.
        /// </summary>
        public readonly string Value;

        /// <summary>
        /// Stores the text as given, with no validation; a malformed value only fails later, when
        /// it is parsed.
        /// </summary>
        public LiteralSyntax(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Gets the stereotype of this object.
        /// </summary>
        /// <returns></returns>
        public abstract StereoType GetKind();
    }

    /// <summary>
    /// This represents a boolean literal type.
    /// </summary>
    public class BooleanLiteralSyntax : LiteralSyntax
    {
        /// <summary>
        /// The value must be text that bool.Parse accepts, because RuntimeArgumentConverter parses
        /// it that way.
        /// </summary>
        public BooleanLiteralSyntax(string value) : base(value)
        {
        }

        /// <summary>
        /// Gets the kind of object this represents.
        /// </summary>
        /// <returns></returns>
        public override StereoType GetKind() => new BooleanValueStereoType();
    }

    /// <summary>
    /// This represents a Numeric literal type.
    /// </summary>
    public class NumericLiteralSyntax : LiteralSyntax
    {
        /// <summary>
        /// All digits becomes an int; anything else goes to double.Parse during conversion, so "3"
        /// gives 3 and "3.5" gives 3.5.
        /// </summary>
        public NumericLiteralSyntax(string value) : base(value)
        {
        }

        /// <summary>
        /// Gets the kind of object this represents.
        /// </summary>
        /// <returns></returns>
        public override StereoType GetKind() => new NumericValueStereoType();
    }

    /// <summary>
    /// This represents a string literal type.
    /// </summary>
    public class QuotedLiteralSyntax : LiteralSyntax
    {
        /// <summary>
        /// During conversion a quoted literal yields its Value unchanged, through the generic
        /// LiteralSyntax branch.
        /// </summary>
        public QuotedLiteralSyntax(string value) : base(value)
        {
        }

        /// <summary>
        /// Gets the kind of object this represents.
        /// </summary>
        /// <returns></returns>
        public override StereoType GetKind() => new StringValueStereoType();
    }
}
