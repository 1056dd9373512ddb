using System;

namespace Common.Commands
{
    public class CommandSelectionResult
    {
        public CommandSelectionResult(Type syntaxtype, string name, bool iscomplete, int rank)
        {
            SyntaxType = syntaxtype;
            Name = name;
            IsComplete = iscomplete;
            Rank = rank;
        }

        public Type SyntaxType { get; }

        /// <summary>
        /// The words of the type's name, separated by spaces.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Whether the words given named every word of the type's name.
        /// </summary>
        public bool IsComplete { get; }

        /// <summary>
        /// Selection priority of the type; the lowest is chosen among several.
        /// </summary>
        public int Rank { get; }
    }
}
