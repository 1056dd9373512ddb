using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Common;
using Communication.Exceptions;
using Communication.Interfaces;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP.Implementation
{
	/// <summary>
	/// Request of the local HTTP server, filled by the connection context from the request line,
	/// the header lines and the content its reader passes on.
	/// </summary>

	public class HttpLocalRequest : HttpRequestBase
	{
		private readonly HttpContextLocal		_context;
		private readonly NameValueCollection	_headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
		private readonly Lazy<NameValueCollection> _servervariables;
		private readonly Lazy<HttpCookieCollection> _cookies;
		private readonly Lazy<IUserAgentQualifier> _uaq;
		private readonly MemoryStream			_content = new MemoryStream();
		private NameValueCollection				_query = new NameValueCollection();
		private string							_method;
		private string							_rawurl;
		private string							_path;

		public HttpLocalRequest(HttpContextLocal context, int requestid)
		{
			_context = context;
			LocalRequestID = requestid;
			Duration = Stopwatch.StartNew();
			_servervariables = new Lazy<NameValueCollection>(PopulateServerVariables);
			_cookies = new Lazy<HttpCookieCollection>(ParseCookies);
			_uaq = new Lazy<IUserAgentQualifier>(() => ObjectFactory.CreateInstance<IUserAgentQualifier>(this));
		}

		public int					LocalRequestID	{ get; }
		/// <summary>
		/// The protocol of the request line, for example "HTTP/1.1".
		/// </summary>
		public string				Version			{ get; private set; }
		public Stopwatch			Duration		{ get; }
		public IUserAgentQualifier	UAQ				=> _uaq.Value;
		public bool					IsChunked		=> "chunked".Equals(_headers["Transfer-Encoding"]?.Trim(), StringComparison.OrdinalIgnoreCase);

		public override string		HttpMethod		=> _method;
		public override string		RawUrl			=> _rawurl;
		public override string		Path			=> _path;
		public override string		FilePath		=> _path;
		public override NameValueCollection QueryString => _query;
		public override NameValueCollection Headers	=> _headers;
		public override NameValueCollection ServerVariables => _servervariables.Value;
		public override HttpCookieCollection Cookies => _cookies.Value;
		public override string		UserAgent		=> _headers["User-Agent"];
		public override string[]	UserLanguages	=> _headers["Accept-Language"]?.Split(',').Select(l => l.Split(';')[0].Trim()).ToArray();
		public override Stream		InputStream		=> _content;
		public override string		ContentType		{ get => _headers["Content-Type"]; set => _headers["Content-Type"] = value; }

		/// <summary>
		/// A missing or malformed Content-Length counts as no content.
		/// </summary>
		public override int ContentLength => int.TryParse(_headers["Content-Length"], out var length) && 0 < length ? length : 0;

		/// <summary>
		/// The scheme follows the connection, or a forwarding proxy's header where the server
		/// accepts those; the host comes from the Host header, else the local end point.
		/// </summary>
		public override Uri Url
		{
			get
			{
				var scheme = _context.IsSecure ? "https" : "http";
				var forwarded = _headers["X-Forwarded-Proto"];
				if (_context.S.EnableProxyHeaders && !string.IsNullOrEmpty(forwarded)) scheme = forwarded.TrimEnd(':');
				var host = _headers["Host"] ?? _context.ServerIP?.ToString();
				return new Uri(scheme + "://" + host + _rawurl);
			}
		}

		/// <summary>
		/// Takes the request line, for example "GET /a%20b?c=1 HTTP/1.1".
		/// </summary>
		internal void ProcessQuery(string requestline)
		{
			var parts = requestline?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts == null || parts.Length != 3 || !parts[2].StartsWith("HTTP/"))
				throw new HttpHeaderFormatException("E2388-04: HTTP request line " + requestline.Quote() + " malformed.");

			_method = parts[0];
			_rawurl = parts[1];
			Version = parts[2];

			var q = _rawurl.IndexOf('?');
			_path = Uri.UnescapeDataString(q < 0 ? _rawurl : _rawurl.Substring(0, q));
			_query = (q < 0) ? new NameValueCollection() : HttpUtility.ParseQueryString(_rawurl.Substring(q + 1));
		}

		/// <summary>
		/// Takes a header line "Name: value"; a repeated name keeps every value.
		/// </summary>
		internal void ProcessHeaderLine(string line)
		{
			var colon = line.IndexOf(':');
			if (colon <= 0)
				throw new HttpHeaderFormatException("E2388-05: HTTP header line " + line.Quote() + " malformed.");

			_headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
		}

		internal void ProcessContent(byte[] buffer, int offset, int count)
		{
			_content.Write(buffer, offset, count);
		}

		/// <summary>
		/// All content is in; the handler reads it from the start.
		/// </summary>
		internal void SetRequestReaderCompleted()
		{
			_content.Position = 0;
		}

		public override Stream GetBufferedInputStream() => InputStream;

		public override byte[] BinaryRead(int count)
		{
			var buffer = new byte[count];
			var read = InputStream.Read(buffer, 0, count);
			if (read < count) Array.Resize(ref buffer, read);
			return buffer;
		}

		public override string ToString() => GetType().Name + "(" + _method + " " + _rawurl + ")";

		private NameValueCollection PopulateServerVariables()
		{
			var result = new NameValueCollection();
			if (_context.ServerIP is IPEndPoint local)
			{
				result.Add("SERVER_PORT", local.Port.ToString());
				result.Add("LOCAL_ADDR", local.Address.ToString());
			}
			if (_context.ClientIP is IPEndPoint remote)
			{
				result.Add("REMOTE_ADDR", remote.Address.ToString());
				result.Add("REMOTE_PORT", remote.Port.ToString());
			}
			return result;
		}

		/// <summary>
		/// Cookie headers carry "name=value" pairs separated by semicolons.
		/// </summary>
		private HttpCookieCollection ParseCookies()
		{
			var result = new HttpCookieCollection();
			foreach (var pair in (_headers.GetValues("Cookie") ?? new string[0]).SelectMany(h => h.Split(';')))
			{
				var eq = pair.IndexOf('=');
				if (0 < eq)
					result.Add(new HttpCookie(pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim()));
			}
			return result;
		}
	}
}
