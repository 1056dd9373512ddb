using System.Collections.Generic;
using System.Linq;

namespace Common.Commands
{
    /// <summary>
    /// The types that a CommandDictionary found for some words, the completely named ones first.
    /// </summary>
    public class CommandSelection
    {
        public CommandSelection(IEnumerable<CommandSelectionResult> results)
        {
            Results = results;
        }

        public IEnumerable<CommandSelectionResult> Results { get; }

        public bool NoMatch
        {
            get { return !Results.Any(); }
        }

        /// <summary>
        /// One type found, or one that the words name completely.
        /// </summary>
        public bool IsConclusive
        {
            get { return Results.Count() == 1 || Results.Count(r => r.IsComplete) == 1; }
        }
    }
}
