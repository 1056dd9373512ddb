/*
 * Parsed time range whose clauses may appear in any order and any number of times.
 */
namespace QUASADEX.Language.Syntax
{
    using Common;

    /// <summary>
    /// This represents a time range with optional bounds and an interval.
    /// </summary>
    [SyntaxSpecification(@"
        {
            START 
            (
                TimeSpecifierSyntax . NotBefore  = $ .
            )
        |
            END
            (
                TimeSpecifierSyntax . NotAfter  = $ .
            )
        |
            YEARS . IntervalKind = MakeString($) .
        |
            WEEKS . IntervalKind = MakeString($) .
        |
            DAYS . IntervalKind = MakeString($) .
        |
            HOURS . IntervalKind = MakeString($) .
        |
            number . IntervalCount = MakeString($) .
        }
    ")]
    public class TimeRangeSyntax
    {
        /// <summary>
        /// Each clause overwrites its field, so the last occurrence wins, and a clause that never
        /// appears leaves its field null.
        /// </summary>
        public object NotBefore;
        public object NotAfter;
        /// <summary>
        /// Holds the text of the last unit keyword given; IntervalCount likewise holds the number
        /// as a string, not a parsed value.
        /// </summary>
        public object IntervalKind;
        public object IntervalCount;
    }
}
