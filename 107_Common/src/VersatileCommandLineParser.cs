using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Parses program arguments by rules. An option rule names its spellings ("-c|--configuration")
    /// and how many arguments follow it; non-option rules are offered every other word, in the
    /// order they were added, until one accepts it.
    /// </summary>
    public class VersatileCommandLineParser
    {
        private class OptionRule
        {
            public int ArgumentCount;
            public Action<string[]> Action;
        }

        private readonly Dictionary<string, OptionRule> _options = new Dictionary<string, OptionRule>(StringComparer.Ordinal);

        private readonly List<Func<string, bool>> _nonoptionrules = new List<Func<string, bool>>();

        /// <exception cref="ArgumentException">When a spelling is already taken.</exception>
        public void AddOptionRule(int argumentcount, string names, Action<string[]> action)
        {
            var rule = new OptionRule { ArgumentCount = argumentcount, Action = action };
            foreach (var name in names.Split('|'))
            {
                _options.Add(name, rule);
            }
        }

        /// <summary>
        /// The rule returns true when it took the word.
        /// </summary>
        public void AddNonOptionRule(Func<string, bool> rule)
        {
            _nonoptionrules.Add(rule);
        }

        /// <summary>
        /// Runs the rules over all arguments at once and returns, in order, the words no rule took.
        /// </summary>
        /// <exception cref="ArgumentException">When an option lacks its arguments.</exception>
        public IEnumerable<string> Parse(IEnumerable<string> args)
        {
            var words = args.ToList();
            var unhandled = new List<string>();

            for (int i = 0; i < words.Count; ++i)
            {
                var word = words[i];
                if (_options.TryGetValue(word, out var rule))
                {
                    if (words.Count - i - 1 < rule.ArgumentCount)
                    {
                        throw new ArgumentException("E4630-16: option " + word + " requires " + rule.ArgumentCount + " argument(s).");
                    }

                    var arguments = words.GetRange(i + 1, rule.ArgumentCount).ToArray();
                    i += rule.ArgumentCount;
                    rule.Action(arguments);
                }
                else if (!_nonoptionrules.Any(accept => accept(word)))
                {
                    unhandled.Add(word);
                }
            }

            return unhandled;
        }

        /// <summary>
        /// Parses a text whose arguments are separated by white space and not quoted, such as a
        /// command file.
        /// </summary>
        public IEnumerable<string> Parse(string text)
        {
            return Parse(text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
