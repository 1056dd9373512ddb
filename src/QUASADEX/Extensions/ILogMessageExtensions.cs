/*
 * Attaches a command result, rendered as text by the common log converter and optionally using an
 * execution target, as data on a log template.
 */
using Common;

using QUASADEX.Converter;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;

namespace QUASADEX.Extensions
{
  public static class ILogMessageExtensions
  {
    public static ILogMessageTemplate WithCommandResult( this ILogMessageTemplate log, object result, IExecutionTarget et = null )
    {
      log = log.WithData( CommonConverters.LogConverter.ConvertResultToText( result, et ) );
      return log;
    }
  }
}
