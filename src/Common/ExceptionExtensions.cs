using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Common;
using System.Reflection;
using Common.Exceptions;

namespace Common
{
    /// <summary>
    /// Exception extension helpers.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Generates summary message assembled from all available layered exceptions.
        /// </summary>
        /// <param name="ex">Exception <see cref="Exception"/></param>
        /// <returns>Summary message.</returns>
        public static string ToSummaryString ( this Exception ex )
        {
            // Each flattened exception gives one line, or several for SQL errors, joined with
            // newlines.
            return Expand(ex).Select(ConvertToLine).ToSeparatorList("\n");
        }

        /// <summary>
        /// Prunes away framework reflection exceptions or expands Aggregates exceptions into one if there is only one available.
        /// </summary>
        /// <param name="argument">Exception <see cref="Exception"/></param>
        /// <returns>Pruned exception <see cref="Exception"/>.</returns>
        public static Exception PruneToSignificant(this Exception argument)
        {
            // Peels wrappers repeatedly, e.g. a TargetInvocationException holding a one-item
            // AggregateException yields that single inner exception.
            for(bool next = true; next;)
            {
                // Subclasses of AggregateException are kept, because only the exact type is
                // unwrapped.
                if (argument is TargetInvocationException invoke && null != invoke.InnerException)
                    argument = invoke.InnerException;
                else 
                    if(argument is AggregateException many 
                        && argument.GetType()==typeof(AggregateException)
                        && 1 == many.InnerExceptions.Count)
                        argument = many.InnerExceptions[0];
                    else next = false;
            }
            return argument;
        }

        /// <summary>
        /// Attempts to keep a stack trace, but may not be very enduring and reliable!
        /// </summary>
        /// <param name="ex">Exception <see cref="Exception"/></param>
        /// <returns>Exception <see cref="Exception"/> .</returns>
        public static Exception PreserveStackTrace(this Exception ex)
        {
            // Couple of hacks to preserve original stack trace
            var mi = typeof(Exception).GetMethod("PrepForRemoting", BindingFlags.NonPublic | BindingFlags.Instance);
            if(null != mi)
            {
                mi.Invoke(ex, new object[0]);
            }
            return ex;
        }

        /// <summary>
        /// Turns a collection of exceptions into a single one.
        /// </summary>
        /// <param name="errors">Exception collection.</param>
        /// <returns>Exception.</returns>
        public static Exception CombineToOne(this IEnumerable<Exception> errors)
        {
            // Null and empty both give null; the sequence is enumerated more than once, so it
            // should be a materialized collection.
            switch(errors?.Count()??0)
            {
            case 0 : return null;
            case 1 : return errors.First();
            default : return new AggregateException(errors);
            }
        }

        /// <summary>
        /// Parses summary error message for error codes.
        /// </summary>
        /// <param name="error">Error <see cref="Exception"/>.</param>
        /// <param name="argument">Summary error message.</param>
        /// <param name="extype">Exception type.</param>
        /// <returns>Exception <see cref="Exception"/>.</returns>
        public static Exception ParseSummaryErrorMessage(this Exception error, string argument, Type extype=null)
        {
            var errors = new List<Exception>();
            // Matches a code such as "E2188-05:" and the rest of that line, so each coded line in
            // the message becomes one exception.
            var re = new Regex(@"\w\d{4}-\d{2}\:.*");
            extype = extype??typeof(ApplicationException);
            if(null!=error)
                errors.Add(error);
            if(null != argument)
            foreach(Match match in re.Matches(argument))
            {
                // extype needs a public constructor taking a single string.
                errors.Add((Exception)System.Activator.CreateInstance(extype, new object[]{match.Value}));
            }
            // With a null error and no matches the list is empty and null is returned.
            error = 1 < errors.Count ? new AggregateException(errors) : errors.FirstOrDefault();
            return error;
        }

        /// <summary>
        /// Converts reflection and aggregate exceptions
        /// </summary>
        /// <param name="ex">Current exception expanded.</param>
        /// <returns>Exceptions colleciton.</returns>
        private static IEnumerable<Exception> Expand(Exception ex)
        {
            if(null!=ex)
            {
                // Reflection wrappers are dropped and aggregates flattened, so only the meaningful
                // exceptions appear in the output, outer ones before inner ones; an aggregate of
                // none is its own line.
                if(ex is TargetInvocationException)
                {
                    foreach(var dex in Expand(ex.InnerException))
                        yield return dex;
                }
                else if(ex is AggregateException aggregate && 0 < aggregate.InnerExceptions.Count)
                {
                    foreach(var cex in aggregate.InnerExceptions)
                        foreach(var dex in Expand(cex))
                            yield return dex;
                }
                else
                {
                    yield return ex;
                    if(null!=ex.InnerException)
                        foreach(Exception dex in Expand(ex.InnerException))
                            yield return dex;
                }
            }
        }

        private static string ConvertToLine(Exception error)
        {
            var result = "";
            // Just check for type name 
            if(error.GetType().Name=="SqlException")
            {
                // SQL messages are split into sentences so each sentence goes on its own "- "
                // line.
                IEnumerable<string> eo = error.Message.Split(new[]{". "}, StringSplitOptions.None);
                var extra = ExtractSqlInfo(error);
                if(extra.HasValue)
                    eo = eo.Append($"Source location: {extra.Value.Item1}({extra.Value.Item2})");
                result = eo.Select(u => "- "+u).ToSeparatorList("\n");
            }
            else result = "- "+error.Message;
            // Attached locations
            if(error is IExceptionWithSourceLocation dex && null != dex.Location)
                result += "\n-- "+dex.Location;

            return result;
        }

        /// <summary>
        /// Extracts Sql information from an exception that has it (lame, reflections based).
        /// </summary>
        /// <param name="ex">Exception <see cref="Exception"/>.</param>
        /// <returns>Sql Procedure name and line.</returns>
        public static (string,int)? ExtractSqlInfo ( Exception ex )
        {
            // Reflection is used so this needs no reference to the SQL client assembly; any
            // missing member returns null.
            if(null == ex) return default;

            // Get the Errors property
            var errorsProperty = ex.GetType().GetProperty("Errors");
            if ( errorsProperty==null )
                return default;

            var errors = errorsProperty.GetValue(ex);
            if(null == errors) return default;

            // Get the first error
            var firstError = errors.GetType().GetProperty("Item", new[]{typeof(int)});
            if(firstError == null)
                return default;

            var errorItem = firstError.GetValue(errors, new object[] { 0 });
            if(null == errorItem) return default;

            // Get the Procedure and LineNumber properties
            var procedureProperty = errorItem.GetType().GetProperty("Procedure");
            var lineNumberProperty = errorItem.GetType().GetProperty("LineNumber");

            var procedure  = procedureProperty?.GetValue(errorItem) as string;
            // The cast to int throws if LineNumber exists but is not an int.
            var lineNumber = lineNumberProperty != null ? (int)lineNumberProperty.GetValue(errorItem) : 0;

            return (procedure, lineNumber);
        }

    }
}
