using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Common.Commands;

namespace Common
{
    /// <summary>
    /// Finds types by the words of their names: "AssetListCommand" is selected by "asset", "asset
    /// list" or "ASSET LIST", a trailing "Command" being no word of its own.
    /// </summary>
    public class CommandDictionary
    {
        private static readonly Regex _words = new Regex("[A-Z]+(?![a-z])|[A-Z]?[a-z]+|[0-9]+");

        private readonly Dictionary<Type, string[]> _names = new Dictionary<Type, string[]>();
        private readonly object _lockobj = new object();

        public IEnumerable<Type> Types
        {
            get
            {
                lock (_lockobj)
                {
                    return _names.Keys.ToList();
                }
            }
        }

        public void AddTypes(IEnumerable<Type> types)
        {
            foreach (Type type in types)
            {
                string name = type.Name;

                // A generic type's name ends in a backtick and its arity.
                int tick = name.IndexOf('`');
                if (tick > 0)
                {
                    name = name.Substring(0, tick);
                }

                if (name.EndsWith("Command") && name.Length > "Command".Length)
                {
                    name = name.Substring(0, name.Length - "Command".Length);
                }

                var words = _words.Matches(name).Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToArray();

                lock (_lockobj)
                {
                    _names[type] = words;
                }
            }
        }

        /// <summary>
        /// The types whose names start with the given words, those the words name completely first.
        /// </summary>
        public CommandSelection Select(IEnumerable<string> names, TypeSelector selector = null)
        {
            var words = names.Select(n => n.ToLowerInvariant()).ToArray();
            var results = new List<CommandSelectionResult>();

            lock (_lockobj)
            {
                foreach (var entry in _names)
                {
                    if (entry.Value.Length >= words.Length
                        && words.SequenceEqual(entry.Value.Take(words.Length))
                        && (selector == null || selector(entry.Key)))
                    {
                        var priority = entry.Key.GetCustomAttribute<CommandSelectionPriorityAttribute>();

                        results.Add(new CommandSelectionResult(
                            entry.Key,
                            string.Join(" ", entry.Value),
                            entry.Value.Length == words.Length,
                            priority == null ? int.MaxValue : priority.Priority));
                    }
                }
            }

            return new CommandSelection(results.OrderBy(r => r.IsComplete ? 0 : 1).ToArray());
        }
    }
}
