namespace QUASADEX.Commands.Errors
{
    /// <summary>
    /// Location in a source
    /// </summary>
    public class SourceLocation
    {
        public string URI;
        public int Line;
        public int Column;
        public int Position;

        /// <summary>
        /// Formats the location with one-based line and column
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Line and Column are zero based and are shown one based, so Line 0 and Column 4 print
            // as "(1,5)".
            return URI + "(" + (Line + 1).ToString() + "," + (Column + 1).ToString() + ")";
        }
    }

    /// <summary>
    /// Error information of the parser
    /// </summary>
    public class ParserErrorInfo : ExceptionErrorInfo
    {
        /// <summary>
        /// Location of the error
        /// </summary>
        public SourceLocation Location;

        /// <summary>
        /// Hints for fixing the error
        /// </summary>
        public string[] Hints;
    }
}
