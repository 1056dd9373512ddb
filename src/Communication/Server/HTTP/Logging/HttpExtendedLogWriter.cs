using System;
using System.IO;
using System.Net;
using System.Text;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation;

namespace Communication.Server.HTTP.Logging
{
	/// <summary>
	/// Writes one line per serviced request in the W3C extended log file format, into a file per
	/// day ("exYYMMDD.log") in LogDirectory. Nothing is written unless logging is enabled and a
	/// directory is given.
	/// </summary>

	public class HttpExtendedLogWriter : IHttpLogWriter
	{
		private const string Fields = "date time c-ip cs-method cs-uri-stem cs-uri-query sc-status sc-bytes cs-bytes time-taken cs(User-Agent)";

		private readonly object _lock = new object();

		public bool		EnableLogging	{ get; set; }
		public string	LogDirectory	{ get; set; }

		public void WriteLogRecord(HttpContextLocal context)
		{
			if (!EnableLogging || string.IsNullOrEmpty(LogDirectory)) return;

			var now = DateTime.UtcNow;
			var request = context.Request;
			var taken = (request as HttpLocalRequest)?.Duration.ElapsedMilliseconds ?? 0;

			var line = string.Join(" ",
				now.ToString("yyyy-MM-dd"),
				now.ToString("HH:mm:ss"),
				Field((context.ClientIP as IPEndPoint)?.Address.ToString()),
				Field(request?.HttpMethod),
				Field(request?.Path),
				Field(request?.Url.Query.TrimStart('?')),
				context.Response?.StatusCode.ToString() ?? "-",
				context.OutputBytes,
				context.InputBytes,
				taken,
				Field(request?.UserAgent));

			lock (_lock)
			{
				Directory.CreateDirectory(LogDirectory);
				var path = Path.Combine(LogDirectory, "ex" + now.ToString("yyMMdd") + ".log");
				var header = File.Exists(path) ? "" : "#Software: " + GetType().FullName + "\r\n#Version: 1.0\r\n#Date: " + now.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n#Fields: " + Fields + "\r\n";
				File.AppendAllText(path, header + line + "\r\n", Encoding.UTF8);
			}
		}

		/// <summary>
		/// Spaces separate the fields, so they become '+'; an empty field is written as '-'.
		/// </summary>
		private static string Field(string value) => string.IsNullOrEmpty(value) ? "-" : value.Replace(' ', '+');

		public void Dispose() { }
	}
}
