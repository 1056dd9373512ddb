/*
 * Runs a command string through ParseExecute and pulls one typed value out of the result.
 * ParseExtract flattens the result with EnumerateResults, rethrows any error or exception item via
 * CheckError, and hands each item to TryParseResult, which unwraps literal syntax and numeric
 * values until the item matches T. Requests for object[] skip this search and cast the raw result.
 * When no item matches, a ResultExtractionException names the requested type and the result.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Errors;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Language.Arithmetics;
using QUASADEX.Language.Syntax;
using System;
using System.Collections;
using System.Collections.Generic;

using static QUASADEX.Converter.CommonConverters;

namespace QUASADEX.Extensions
{
  public static class IExecutionTargetParserExtensions
  {
    public static T ParseExtract<T>(this IExecutionTarget et, string command, ExecutionOptions options = null)
    {
      T item = default;
      bool found = false;
      options = options ?? new ExecutionOptions { UseTargetStack = true, CaptureResults = false };
      var result = et.ParseExecute( command, options );

      // The raw result must itself be an object[] for this cast to succeed; CommandResult items
      // are not unwrapped on this path.
      if( typeof(T) == typeof(object[]) )
      {
        item = (T)result;
        found = true;
      }
      else
        foreach( var obj in EnumerateResults( result ) )
        {
          // Errors are checked one item at a time, so an error item placed after the first
          // matching item is never reached.
          CheckError( obj );
          if( TryParseResult<T>( obj, ref item ) )
          {
            found = true;
            break;
          }
        }

      if(!found )
        throw new ResultExtractionException(
          "E2543-01: QUASADEX result extraction of [" + typeof(T).Name + "] from [" + result?.ToString() + "] did not yield a result." );
      return item;
    }

    public static T ParseExtract<T>( this IExecutionTarget et, out T result, string command, ExecutionOptions options = null )
    {
      return result = et.ParseExtract<T>( command, options );
    }

    /// <summary>Filters command errors.</summary>
    /// <param name="item">The item.</param>
    /// <exception cref="Exception">Thrown when the item is an error or an exception.</exception>
    private static void CheckError( object item )
    {
      if(item is ErrorInfo ec) throw ErrorInfoConverter.ConvertToException(ec);
      if(item is Exception ex) throw ex;
    }

    /// <summary>Parses the result.</summary>
    /// <typeparam name="T">The result type.</typeparam>
    /// <param name="item">The item.</param>
    /// <param name="retval">The retval.</param>
    /// <returns><c>true</c> if the results was parsed, otherwise<c>false</c>.</returns>
    /// <exception cref="ArgumentNullException">item is null.</exception>
    private static bool TryParseResult<T>(object item, ref T retval)
    {
      bool found = false;
      bool isStringType = typeof(T) == typeof(string);
      // A null item raises ArgumentNullException, so a null inside a result list aborts the whole
      // extraction.
      item = item ?? throw new ArgumentNullException();

      // Unwraps repeatedly: a LiteralSyntax holding a NumericValue with base value 5 becomes 5
      // after two passes, and for T of string that int becomes "5" on a third pass and then
      // matches.
      for(;;)
      {
        if (item is T result)
        {
          retval = result;
          found = true;
          break;
        }
        else if( item is LiteralSyntax li ) 
            item = li.Value;
        else if( item is NumericValue nv ) 
            item = nv.BaseValue;
        else if( isStringType && item.GetType().IsValueType) 
            item = ConvertToString(item);
        else 
            break;
      }

      return found;
    }

    // Since the value is not directly derived from a string but from a numeric syntax converter to ToString is required.
    private static object ConvertToString(object item ) => 
        item.ToString();
    
    /// <summary>
    /// Yields nothing for null, the Items of a CommandResult, the elements of an object[], and
    /// otherwise the result itself as a single item.
    /// </summary>
    private static IEnumerable<object> EnumerateResults(object result)
    {
      if( null != result )
        if( result is CommandResult cr )
        {
          foreach( var item in cr.Items )
            yield return item;
        }
        else if( result is object[] ol )
        {
          foreach( var item in ol )
            yield return item;
        }
        else
            yield return result;
    }
  }
}
