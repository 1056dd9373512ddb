using System.Diagnostics;

namespace Common.ParserFramework.TraceFlags {
    /// <summary>
    /// Container for trace syntax diagnostics.
    /// </summary>
    public class TraceSyntaxParser {
    }
    /// <summary>
    /// Classification of general trace diagnostic messages.
    /// </summary>
    public class TraceSyntaxParserGeneral : TraceSyntaxParser {
    }
    /// <summary>
    /// Classification of trace diagnostic messages for parsing elements.
    /// </summary>
    public class TraceSyntaxParserParsing : TraceSyntaxParser {
    }
    /// <summary>
    /// Classification of trace diagnostic messages for transistion selector elements.
    /// </summary>
    public class TraceSyntaxParserSelection : TraceSyntaxParser {
    }
    /// <summary>
    /// Classification of trace diagnostic messages value and associated statement evaluation .
    /// </summary>
    public class TraceSyntaxParserProductionCacheTables {
    }
    /// <summary>
    /// Classification of trace diagnostic messages statement evaluation elements.
    /// </summary>
    public class TraceSyntaxParserStatementEvaluator {
    }
    /// <summary>
    /// Definition of verbose trace messages for the PRODUCTION grammar element of the syntax parser.
    /// </summary>
    public class ProductionCacheVerboseTraceFlag {
    }
    /// <summary>
    /// Definition of summary trace messages for the PRODUCTION grammar element of the syntax parser.
    /// </summary>
    public class ProductionCacheSummaryTraceFlag {
    }
    /// <summary>
    /// Conditional definition for enabling trace messages for the PRODUCTION grammar element of the syntax parser.
    /// </summary>
    public class ProductionCacheEnableTraceFlag {
    }
}
