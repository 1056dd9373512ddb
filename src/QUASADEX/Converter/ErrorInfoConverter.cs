/*
 * Translates exceptions into ErrorInfo trees and rebuilds exceptions from them. GetErrorInfo
 * recurses through wrapped, inner and aggregated exceptions and turns parser exceptions into
 * ParserErrorInfo with hints and a source location. The reverse path resolves the recorded type
 * name and picks a constructor by how many child errors there are. It falls back to
 * CommandErrorInfoException when the type cannot be found or built, so each ErrorInfo gives a
 * non-null exception.
 */
using System;
using System.Linq;
using QUASADEX.Commands.Errors;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using System.Reflection;
using Common.Tokenization;
using QUASADEX.Exceptions;
using System.Collections.Generic;
using Common;
using Common.ParserFramework;
using Common.ParserFramework.Exceptions;
using ExceptionObject = Common.ExceptionExtensions;
using LogObject = Common.Log;

namespace QUASADEX.Converter
{
	public class ErrorInfoConverter : IErrorInfoConverter
	{
		#region methods
		public ErrorInfo GetErrorInfo(Exception ex)
		{
			if (ex == null)
				return null;

			// The while returns on its first pass, so it acts as an if: a reflection wrapper with
			// an inner exception is skipped and the inner one is described instead.
			while (ex is TargetInvocationException && ex.InnerException != null)
				return GetErrorInfo(ex.InnerException);

			ErrorInfo info;

			if (ex is ParserException parser)
			{
				ParserErrorInfo einfo = new ParserErrorInfo() {
					Hints = (parser.Hints ?? new ProductionErrorHint[0]).Select(e => e.Text).ToArray(),
					Location = ConvertToSourceLocation(parser.Location),
				};

				info = einfo;
			}
			else
			{
				info = new ExceptionErrorInfo();
			}

			info.Message = ex.Message;
			info.TypeName = ex.GetType().FullName;
			info.StackTrace = ex.StackTrace;

			List<ErrorInfo> einfos = new List<ErrorInfo>();

			// Reason and extended error infos are exclusive: an exception implementing both
			// contributes only its Reason.
			if (ex is IExceptionWithReason reason)
			{
				info.Reason = reason.Reason;
			}
			else if (ex is IExceptionWithExtendedErrorInfos error)
			{
				if (error.Errors != null)
				{
					einfos.AddRange(error.Errors);
				}
			}

			// Extended infos come first in Errors, followed by either every aggregated inner
			// exception or the single inner exception, each converted recursively.
			if (ex is AggregateException multi)
			{
				einfos.AddRange(multi.InnerExceptions.Select(e => GetErrorInfo(e)).ToArray());
			}
			else if (ex.InnerException != null)
			{
				einfos.AddRange(new ErrorInfo[] { GetErrorInfo(ex.InnerException) });
			}

			info.Errors = einfos.ToArray();
			return info;
		}

		public SourceLocation ConvertToSourceLocation(ITokenLocation location)
		{
			if (location != null)
			{
				return new SourceLocation() {
					Line = location.Line,
					Column = location.Column,
					Position = location.StartPosition,
					URI = location.BaseURI,
				};
			}

			return null;
		}

		public Exception ConvertToException(IEnumerable<ErrorInfo> errors)
		{
			// The query is deferred, so Count, Any and First each run the conversion again; zero
			// infos give null, one gives its exception, more give an AggregateException.
			IEnumerable<Exception> exceptions = errors.Select(e => ConvertToException(e));

			if (exceptions.Count() > 1)
			{
				return new AggregateException(exceptions);
			}
			else if (exceptions.Any())
			{
				return exceptions.First();
			}

			return null;
		}

		public Exception ConvertToException(ErrorInfo e)
		{
			Exception exception = null;
			ConstructorInfo cinfo;
			// A null Errors array counts as zero children.
			int errors = e.Errors?.Length ?? 0;
			Type extype = null;

			// The partial resolver is tried first, then Type.GetType; a type not deriving from
			// Exception is treated like a missing one.
			if (!PartialTypeResolver.TryResolve(e.TypeName, null, out extype))
			{
				extype = Type.GetType(e.TypeName);
			}

			if (extype != (Type)null && typeof(Exception).IsAssignableFrom(extype))
			{
				try
				{
					// Constructors are tried from richest to plainest. With two or more children,
					// a (string, IEnumerable<Exception>) constructor such as AggregateException's
					// gets them all. Failing that, with at least one child a (string, Exception)
					// constructor gets only the first. Next come message only, message with a null
					// inner exception, and parameterless, which drops the message.
					if (1 < errors && (cinfo = extype.GetConstructor(new Type[] { typeof(string), typeof(IEnumerable<Exception>) })) != null)
					{
						exception = cinfo.Invoke(new object[] { e.Message, e.Errors.Select(ConvertToException) }) as Exception;
					}
					else if (0 < errors && (cinfo = extype.GetConstructor(new Type[] { typeof(string), typeof(Exception) })) != null)
					{
						exception = cinfo.Invoke(new object[] { e.Message, ConvertToException(e.Errors[0]) }) as Exception;
					}
					else if ((cinfo = extype.GetConstructor(new Type[] { typeof(string) })) != null)
					{
						exception = cinfo.Invoke(new object[] { e.Message }) as Exception;
					}
					else if ((cinfo = extype.GetConstructor(new Type[] { typeof(string), typeof(Exception) })) != null)
					{
						exception = cinfo.Invoke(new object[] { e.Message, null }) as Exception;
					}
					else if ((cinfo = extype.GetConstructor(new Type[] { })) != null)
					{
						exception = cinfo.Invoke(new object[] { }) as Exception;
					}
					else
					{
						LogObject.CreateRestraint().WithHeader("R2958-13: exception type " + e.TypeName.SQLIDQuote() + " constructor unavailable.").WithStackTrace().Submit();
					}
				}
				catch (Exception ex)
				{
					// Invoke wraps a throwing constructor, so a failure lands here, leaves
					// exception null and the fallback below applies.
					Log.Restraint("{0}", "R2958-11: exception type " + e.TypeName.SQLIDQuote() + " construction failed:\n" + ex.ToSummaryString());
				}
			}
			else
			{
				Log.Forward("{0}", "R2958-12: exception type " + e.TypeName.SQLIDQuote() + " was not found.");
			}

			if (exception == null)
			{
				// The fallback keeps the whole ErrorInfo and converts every child, so no recorded
				// error is dropped.
				exception = new CommandErrorInfoException(e, (e.Errors ?? new ErrorInfo[0]).Select(u => ConvertToException(u)));
			}

			return exception;
		}

		public Exception ConvertToException(IExecutionContext ec, object argument)
		{
			while (true)
			{
				// An ErrorInfo is converted and then returned on the next pass through the
				// Exception case; unsupported arguments produce an ArgumentException as the return
				// value, not a throw.
				switch (argument)
				{
				case ErrorInfo err: argument = ConvertToException(err); break;
				case Exception ex: return ex;
				case IEnumerable<Exception> exs:
					// An empty sequence gives null, one item is returned itself, more are wrapped
					// in an AggregateException over a copied array.
					switch (exs.Count())
					{
					case 0: return null;
					case 1: return exs.First();
					default: return new AggregateException("E2559-11: multiple errors occured.", exs.ToArray());
					}
				default: return new ArgumentException("E2527-05: error information argument [" + argument + "] was not converted to an exception.");
				}
			}
		}
		#endregion
	}
}
