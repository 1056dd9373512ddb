/*
 * Unwraps command results into a typed value or an exception. ExtractResult loops, peeling
 * CommandResult wrappers and object sequences until it reaches a T, null or an ErrorInfo. Each
 * ErrorInfo it finds becomes an exception through the shared ErrorInfoConverter from
 * CommonConverters. NormalizeResults collapses an object sequence to null, its single element or
 * an array.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Errors;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Converter
{
    public static class CommandResultConverter
    {
        public static T ExtractResult<T>(object argument)
        {
            // Each pass returns, throws or replaces argument with an inner value. Example: a
            // CommandResult whose Items hold a T becomes that Items sequence, then
            // OfType<T>().FirstOrDefault() yields the T, and the next pass returns it.
            for (;;
            )
            {
                // The T check comes first, so a T that is also a CommandResult or a sequence is
                // returned unchanged.
                if (argument is T)
                {
                    return (T)argument;
                }

                var crargument = argument as CommandResult;
                if (crargument != null)
                {
                    // Null Items count as no errors; argument then becomes null and the next pass
                    // returns default(T).
                    var errors = crargument.Items?.OfType<ErrorInfo>() ?? new ErrorInfo[0];
                    if (errors.Any())
                    {
                        var ex = CommonConverters.ErrorInfoConverter.ConvertToException(errors);
                        throw ex;
                    }
                    argument = crargument.Items;
                    continue;
                }

                var collargument = argument as IEnumerable<object>;
                if (collargument != null)
                {
                    // Keeps only the first element of type T and drops the rest; if nothing
                    // matches, argument becomes null and the loop ends in default(T).
                    argument = collargument.OfType<T>().FirstOrDefault();
                    continue;
                }

                if (argument == null)
                    return default(T);

                var ei = argument as ErrorInfo;
                if (ei != null)
                {
                    var ex = CommonConverters.ErrorInfoConverter.ConvertToException(new[] { ei });

                    // Exceptions that implement IGeneralException are rethrown as they are; any
                    // other exception is wrapped in a RemoteInvocationException and kept as its
                    // inner exception.
                    if (ex is IGeneralException)
                    {
                        throw ex;
                    }
                    else
                    {
                        throw new RemoteInvocationException("E2754-02: command failed, unable to extract result, rethrow [" + ex?.GetType()?.Name + "].", ex);
                    }
                }

                throw new ArgumentException("E2136-25: unable to extract [" + typeof(T).Name + "] from [" + argument + "].");
            }
        }

        public static Object NormalizeResults(object argument)
        {
            var list = argument as IEnumerable<Object>;
            if (list != null)
            {
                // Count() enumerates the sequence and First or ToArray enumerate it again. A
                // string is not an IEnumerable<object>, so it passes through to the final return
                // unchanged.
                switch (list.Count())
                {
                    case 0:
                        return null;

                    case 1:
                        return list.First();

                    default:
                        return list.ToArray();
                }
            }
            return argument;
        }
    }
}
