using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Parses command line words by rules. An option rule names its spellings, as in "-v|--verbose",
    /// and how many words after the option are its arguments. Words that are no option go to the
    /// non-option rules until one takes them; words no rule takes are returned. With
    /// StopAfterNonOption, the first such word ends parsing and it and all after it are returned.
    /// An unknown option, or one without its arguments, throws.
    /// </summary>
    public class VersatileCommandLineParser
    {
        private readonly Dictionary<string, (int Count, Action<string[]> Action)> _options = new Dictionary<string, (int, Action<string[]>)>();
        private readonly List<Func<string, bool>> _nonoptions = new List<Func<string, bool>>();

        public bool StopAfterNonOption { get; set; }

        public void AddOptionRule(int argumentcount, string spellings, Action<string[]> action)
        {
            foreach (var s in spellings.Split('|'))
                _options[s] = (argumentcount, action);
        }

        public void AddNonOptionRule(Func<string, bool> rule) => _nonoptions.Add(rule);

        /// <summary>
        /// Parses a command line text, its words separated by white space.
        /// </summary>
        public IEnumerable<string> Parse(string commandline)
        {
            return Parse((commandline ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <returns>The words no rule took.</returns>
        public IEnumerable<string> Parse(string[] args)
        {
            var unhandled = new List<string>();
            for (var i = 0; i < args.Length; i++)
            {
                var word = args[i];
                if (_options.TryGetValue(word, out var rule))
                {
                    if (args.Length - i - 1 < rule.Count)
                        throw new ArgumentException("E2262-06: option " + word.Quote() + " expects " + rule.Count + " argument(s).");
                    var arguments = args.Skip(i + 1).Take(rule.Count).ToArray();
                    i += rule.Count;
                    rule.Action(arguments);
                }
                else if (word.Length > 1 && word[0] == '-')
                    throw new ArgumentException("E2262-07: option " + word.Quote() + " was not supported.");
                else if (!_nonoptions.Any(r => r(word)))
                {
                    if (StopAfterNonOption)
                    {
                        unhandled.AddRange(args.Skip(i));
                        break;
                    }
                    unhandled.Add(word);
                }
            }
            return unhandled;
        }
    }
}
