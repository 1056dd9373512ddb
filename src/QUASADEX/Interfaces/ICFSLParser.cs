/*
 * Parses text into an untyped result with optional parameters; the token variant also returns the
 * tokens through an out parameter.
 */
using System.Collections.Generic;
using Common.Tokens;

namespace QUASADEX.Interfaces
{

public interface ICFSLParser
{
    object Parse(string text, CFSLParserParameters parameters = null);
}

public interface ICFSLParserTokenResult : ICFSLParser
{
    object Parse(string text, out IEnumerable<Token> tokens);
}
}
