/*
 * Turns parsed argument objects into runtime values for a reflected method's parameters.
 * ConvertArguments pairs arguments with parameters in order, and ConvertArgument unwraps each
 * argument step by step (assets, variables, numeric values, literals, evaluate commands) until no
 * rule matches. Arguments that fall to a params parameter are gathered and converted into one
 * array of its element type. Evaluate commands are executed through the execution context, so
 * converting an argument can run commands.
 */
namespace QUASADEX.Language.Converters
{
    using QUASADEX.Converter;
    using static QUASADEX.Converter.CommonConverters;
    using QUASADEX.Converter.Rules;
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;
    using QUASADEX.Language.Arithmetics;
    using QUASADEX.Language.Commands;
    using QUASADEX.Language.Syntax;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    internal class RuntimeArgumentConverter
    {
        public static object[] ConvertArguments(IExecutionContext ec, ParameterInfo [] parameters, object [] arguments)
        {
            List< object > recto;

            ParameterInfo p = null;
            List<object> tail = null;

            recto = new List<object>();

            int i = 0;
            int j = 0;
            // j advances only for ordinary parameters, so once a params parameter is reached,
            // every remaining argument is collected into tail against that same parameter.
            for (; i < arguments.Length; i++)
            {
                p = parameters[j];
                if (IsParamArray(p))
                {
                    tail = tail ?? new List<object>();
                    tail.Add(arguments[i]);
                }
                else
                {
                    // Each ordinary argument is converted on its own, and a one-element array
                    // result is reduced to its only element.
                    recto.Add(ConvertArgument(ec, arguments[i], p.ParameterType));
                    j++;
                }
            }

            // Fill up to the end with null held parameters.
            if ( tail == null)
            {
                // Without collected params arguments, the remaining parameters are filled with
                // null; for example, three parameters and one argument give [value, null, null].
                for(; j < parameters.Length; j++)
                {
                    recto.Add(null);
                }
            }
            else
            {
                // p still holds the params parameter from the last loop pass, and its element type
                // sets the array's type; for example a string[] parameter with two extra arguments
                // gives a string array of length 2.
                Type t = p.ParameterType.GetElementType();
                Array add = Array.CreateInstance(t, tail.Count);
                for (i = 0; i < tail.Count; i++)
                {
                    object arg = ConvertArgument(ec, tail[i], t);
                    // Array.SetValue throws if a converted value cannot be stored in the element
                    // type.
                    add.SetValue(arg, i);
                }

                recto.Add(add);
            }

            return recto.ToArray();
        }

        private static bool IsParamArray(ParameterInfo p)
        {
            return p.GetCustomAttribute<ParamArrayAttribute>() != null;
        }

        public static object ConvertArgument(IExecutionContext ec, object argument, Type datatype)
        {
            object recto = ConvertArgument(ec, argument);
            // An evaluate command can produce an object array. A one-element array is replaced by
            // its element, while empty or longer arrays pass through unchanged.
            if ( recto is object [] store)
            {
                if (1 == store.Length)
                {
                    recto = store[0];
                }
            }
            return recto;
        }

        public static object ConvertArgument(IExecutionContext ec, object argument)
        {
            // Rules are applied repeatedly because one step can yield another convertible object;
            // for example, a variable holding a NumericValue resolves first to that value and then
            // to its BaseValue.
            while (true)
            {
                if (argument is IAssetIdentifier)
                {
                    argument = new AssetIdentifierSingularExtractionRule(false).Apply(ec, argument);

                }
                else if (argument is IVariableIdentifier variableId)
                {
                    argument = ec.GetVariables().GetVariable(variableId, false);
                }
                else if (argument is NumericValue num)
                {
                    argument = num.BaseValue;
                }
                else if (argument is BooleanLiteralSyntax booSyn)
                {
                    // bool.Parse ignores case and surrounding whitespace and throws
                    // FormatException for any other text.
                    argument = bool.Parse(booSyn.Value);
                }
                else if (argument is NumericLiteralSyntax numSyn)
                {
                    argument = ConvertNumericLiteral(numSyn.Value);
                }
                else if (argument is LiteralSyntax litSyn)
                {
                    argument = litSyn.Value;
                }
                else if (argument is EvaluateCommand cmdArg)
                {
                    argument = ConvertCommandResult(ec, cmdArg);
                }
                else
                {
                    break;
                }
            }

            return argument;
        }

        private static object ConvertCommandResult(IExecutionContext ec, object command)
        {
            object recto = new CommandExecuteRule().Apply(ec, command);

            recto = CommandResultConverter.NormalizeResults(recto);
            return recto;
        }

        public static object ConvertNumericLiteral(string value)
        {
            // Only plain digit strings become int, so "42" gives int 42, while "4.5" or "-3" go to
            // double.Parse. A digit string beyond int range throws OverflowException from
            // int.Parse.
            if (new Regex(@"^[0-9]+$").IsMatch(value))
            {
                return int.Parse(value);
            }
            else
            {
                // double.Parse uses the invariant culture, so the decimal separator is always a point.
                return double.Parse(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
