/*
 * Parser exception for class selection, located at the given token. When selection results are
 * supplied, each result's name becomes one error hint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Commands;
using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework.Exceptions
{
    [Serializable]
    public class ClassSelectionException : ParserException
    {
        public ClassSelectionException(Token token, string message, IEnumerable<CommandSelectionResult> results = null)
            : base(token.Location, message)
        {
            // Without results, Hints keeps its default of null.
            if (null != results)
            {
                Hints = results.Select(r => new ProductionErrorHint(r.Name)).ToArray();
            }
        }
    }
}
