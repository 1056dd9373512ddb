/*
 * Converts an exception into an MIErrorInfo tree, recursing through an AggregateException's inner
 * exceptions or else the single InnerException.
 */
using System;
using System.Linq;
using MIF.Data;

namespace MIF.Converters
{
	public static class MIErrorConverter
	{
		public static MIErrorInfo GetErrorInfo(Exception error)
		{
			var result = new MIErrorInfo
			{
				Message = error.Message,
				StackTrace = error.StackTrace,
				TypeName = error.GetType().Name,
			};
			// OfType drops the null entry that a missing InnerException produces, so leaf errors
			// leave InnerErrors null rather than empty.
			var inners = ((error as AggregateException)?.InnerExceptions.ToArray() ?? new[] { error.InnerException }).OfType<Exception>();
			if(inners.Any())
			{
				result.InnerErrors = inners.Select(GetErrorInfo).ToList();
			}
			return result;
		}
	}
}
