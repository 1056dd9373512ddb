/*
 * Maps shell command names to instruction types and turns a command line into an instruction. A
 * lazily built map links each registered name to the public static Parse method of a concrete
 * IInstruction type in this assembly, using the names from CommandNameAttribute. Parse tokenizes
 * the text, lowercases the first token, looks it up and invokes the matching Parse with the
 * remaining tokens. Unknown or empty input yields a NoOperationModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Model;
using Common;

namespace DORLERIA.Shell.Commands
{
    internal class CommandParser
    {
        /// <summary>
        /// Lazy&lt;T&gt; builds the map once, on first access, under its default thread-safe mode.
        /// </summary>
        private static readonly Lazy<Dictionary<string, MethodInfo>> _commandmap
            = new Lazy<Dictionary<string, MethodInfo>>(ValidateCommandMap);

        public static IReadOnlyDictionary<string, MethodInfo> CommandMap => _commandmap.Value;

        private static Dictionary<string, MethodInfo> ValidateCommandMap()
        {
            var result = new Dictionary<string, MethodInfo>();

            var infomodels = PartialTypeResolver.GetLoadableTypes(typeof(CommandParser).Assembly)
                    .Where(t => !t.IsAbstract && PartialTypeResolver.IsAssignableFromLoadable(typeof(IInstruction), t))
                    .ToList();

            foreach (var infomodel in infomodels)
            {
                // Types without a public static Parse are logged and skipped even if they carry
                // command names.
                var method = infomodel.GetMethod("Parse", BindingFlags.Static | BindingFlags.Public);

                if (method is null)
                {
                    Log.Warning($"W4937-21: command {infomodel.Name.SQLIDQuote()} has no static Parse method, ignored.");
                    continue;
                }

                // A type without CommandNameAttribute yields no names, so it is never registered.
                foreach (var commandName in GetCommandNames(infomodel))
                {
                    // The first registration of a name wins, so the order in which types are
                    // enumerated decides collisions.
                    if (result.ContainsKey(commandName))
                    {
                        Log.Warning($"W4937-22: command {commandName.Quote()} was already assigned.");
                        continue;
                    }

                    // Keys are stored exactly as written, and lookups use the lowercased first
                    // token against this case-sensitive dictionary, so only lowercase attribute
                    // names can match.
                    result.Add(commandName, method);
                }
            }

            return result;
        }

        public static IEnumerable<string> GetCommandNames(Type type)
        {
            var attr = type.GetCustomAttribute<CommandNameAttribute>();

            return attr?.Names ?? Array.Empty<string>();
        }

        public IInstruction Parse(string text)
        {
            var tokens = new CommandTokenizer().Split(text);
            return Parse(tokens);
        }

        private IInstruction Parse(IEnumerable<string> tokens)
        {
            // take the first token for the instruction name
            var name = tokens.FirstOrDefault()?.ToLower();
            tokens = tokens.Skip(1);

            IInstruction ins;

            if (name is object && CommandMap.TryGetValue(name, out var method))
            {
                // The Parse signature's arity decides the call. One parameter receives the
                // remaining tokens; two also receive the lowercased command name, letting one
                // class tell its aliases apart. Example: "Login bob" invokes with tokens ["bob"]
                // and name "login".
                switch (method.GetParameters().Length)
                {
                    case 1:
                        // MethodInfo.Invoke wraps exceptions thrown inside Parse, such as its
                        // ArgumentExceptions, in a TargetInvocationException.
                        ins = (IInstruction)method.Invoke(null, new object[] { tokens });
                        break;

                    case 2:
                        ins = (IInstruction)method.Invoke(null, new object[] { tokens, name });
                        break;

                    default:
                        throw new NotSupportedException();
                }

                return ins;
            }
            else if (name is object)
            {
                // An unknown name is not an error to the caller: it is logged with a stack trace
                // and the shell receives a no-op instruction.
                Log.Create(LogSeverity.Warning)
                    .WithHeader($"E4837-28: command {name.Quote()} was not supported.")
                    .WithStackTrace()
                    .Submit();

                ins = new NoOperationModel();
            }
            else
            {
                // Empty input, with no first token, also yields a no-op.
                ins = new NoOperationModel();
            }

            return ins;
        }
    }
}
