/*
 * Base class with shared helpers for request handlers. It offers conditional logging through Log,
 * with the handler's own text as the header, and reads the first non-empty of several headers. It
 * also takes a bearer token from Authorization or X-Authorization, maps exception types to HTTP
 * status codes and strips parameters from the content type. Verbose tracing follows the per-type
 * ClassTrace setting.
 */
using QUASADEX;
using Common;
using Communication.Server.DIGID.Exceptions;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Communication.Server.DIGID.Abstract
{
	public abstract class CommonHandlerBase
	{
		public string Prefix { get; set; }
		protected virtual bool ShowWarnings { get => true; }
		protected virtual bool ShowVerbose { get => ClassTrace.IsTraceEnabled(GetType()); }

		protected void Trace(bool condition, string message, params object[] data)
		{
			if(condition)
				Trace(true, LogSeverity.Debug, message, data);
		}
		protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
		{
			if(condition)
				Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
		}
		protected void Warning(string message, params object[] data)
		{
			Trace(ShowWarnings, LogSeverity.Warning, message, data);
		}
		protected string ReadHeader(NameValueCollection headers, params string[] keys)
		{
			string value = null, test;
			// Keys are tried in the order given, and the first non-empty value wins; if none
			// matches, the result is null.
			foreach(var key in keys)
			{
				test = headers[key];
				if(!string.IsNullOrEmpty(test))
                {
					value = test;
					break;
                }
			};
			return value;
		}
		protected string ExtractAccessToken(HttpRequestBase request)
		{
			return ExtractAccessToken(ReadHeader(request.Headers, "Authorization", "X-Authorization"));
		}
		protected string ExtractAccessToken(string value)
		{
			string token = null;
			// "Bearer" is matched case-insensitively; the Substring(6) skips those six letters, so
			// "bearer abc " yields "abc", and a bare "Bearer" yields null.
			if(value != null && value.StartsWith("Bearer", StringComparison.InvariantCultureIgnoreCase))
			{
				token = value.Substring(6).Trim();
				token = string.IsNullOrEmpty(token) ? null : token;
			}
			return token;
		}
		protected int GetStatusCodeFromException(Exception error)
		{
			// Subclasses such as ArgumentNullException also give 403; any exception not listed
			// falls through to 500.
			if(error is NotSupportedException || error is ArgumentException || error is AccessTokenException || error is ApplicationException)
				return 403;
			if(error is System.IO.FileNotFoundException || error is System.IO.DirectoryNotFoundException)
				return 404;
			return 500;
		}
		protected string ExtractContentType(HttpRequestBase q)
		{
			string contenttype = null;
			string header = q.ContentType;
			if(header != null)
				contenttype = header.Split(';').FirstOrDefault();
			return contenttype;
		}

	}
}
