/*
 * Builds a request object from a parsed request line and header collection. It decodes the path
 * and query, keeps the raw URL, and picks a body stream over the connection's IO based on the
 * transfer headers. That stream reads straight from the connection, so it must be consumed or
 * drained before the next header is read, which HttpContext5262.Execute does. The full URL is
 * rebuilt on each access from scheme, Host header, path and the re-encoded query.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using Common;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// Implementation of <see cref="HttpRequestBase"/> on top of raw stream. Assumption is that Content-Length is still contained in the raw request.
/// </summary>

internal class HttpRequest5262 : HttpRequestBase
{
	public        override    string          HttpMethod			{ get; }
	public        override	string			Path				{ get; }
	public        override	string			RawUrl				{ get; }
	public        override	NameValueCollection QueryString		{ get; }
	public        override	NameValueCollection Headers			{ get; }
	public        override	NameValueCollection ServerVariables{ get; }
	public        override	Uri				Url					{ get { return GetRequestUrl(); } }
	public        override	int				ContentLength		{ get { return _contentlength; } }
	public        override	Stream			InputStream			{ get { return _body; } }
	public        override	string			ContentType			{ get { return Headers["Content-Type"]; } set { throw new NotSupportedException(); } }
	/// <summary>The server is one application at its root; handlers map below it by path prefix.</summary>
	public        override	string			ApplicationPath		{ get { return "/"; } }

	public HttpRequest5262(HttpContext5262 context, string method, string path, string version, NameValueCollection headers, NameValueCollection servervariables)
	{
		C				= context;
		HttpMethod		= method;
		Headers			= headers;
		ServerVariables	= servervariables;

		(Path, QueryString) = ParsePathAndQuery(path);
		RawUrl = path;

		string? hdrtransferencoding = Headers["Transfer-Encoding"];

		// Chunked transfer encoding, compared case-insensitively, takes precedence over
		// Content-Length.
		if (hdrtransferencoding != null && hdrtransferencoding.Equals("chunked", StringComparison.InvariantCultureIgnoreCase))
		{
			_body	= new ChunkedReadStream(C.IO);
		}
		else
		{
			string?	hdrcontentlength	= Headers["Content-Length"];
			// Only a positive, parseable Content-Length gets a length-limited reader; "0", a
			// missing value or a non-numeric one gives an empty read-only stream, so Execute's
			// drain ends at once.
			if (hdrcontentlength != null && int.TryParse(Headers["Content-Length"], out _contentlength) && 0 < _contentlength)
			{
				_body = new ContentReadStream(C, _contentlength);
			}
			else
			{
				_body = new MemoryStream(new byte[0] { }, writable: false);
			}
		}

		Assertion.Check(_body != null);
	}

	public override Stream  GetBufferedInputStream()
		=> InputStream;

	/// <summary>
	/// Reads the specified number of bytes from the input stream.
	/// </summary>
	public override byte[]  BinaryRead(int count)
	{
		// Makes a single Read, so fewer bytes than asked for may come back even if more follow:
		// count 100 with 40 delivered gives a 40-byte array.
		byte[]  buffer = new byte[count];
		int     bytesread = InputStream.Read(buffer, 0, count);

		if (bytesread < count)
		{
			byte[]  result = new byte[bytesread];

			Array.Copy(buffer, 0, result, 0, bytesread);

			return result;
		}
		else
		{
			return buffer;
		}
	}

	/// <summary>
	/// Parse a raw URL into path and query string components, URL decoding the path.
	/// </summary>
	/// <param name="rawPath">The URI-encoded request URL.</param>
	private	static (string, NameValueCollection) ParsePathAndQuery(string rawPath)
	{
		// Only the first ? separates: "/a%20b?x=1" gives path "/a b" and query text "x=1" for
		// DecodeQueryString.
		int				qpos	= rawPath.IndexOf('?');
		string			path;
		NameValueCollection	query;

		if (qpos < 0)
		{
			path			= Uri.UnescapeDataString(rawPath);
			query			= new NameValueCollection();
		}
		else
		{
			path			= Uri.UnescapeDataString(rawPath.Substring(0, qpos));
			query			= UriConverter.DecodeQueryString(rawPath.Substring(qpos + 1));
		}

		return (path, query);
	}

	private Uri GetRequestUrl()
	{
		Uri	result;
		string sch;

		// With proxy headers enabled, a non-empty x-forwarded-proto sets the scheme and gets a
		// colon added if it lacks one, so "https" becomes "https:"; otherwise IsSecure chooses.
		if (C.S.Server.EnableProxyHeaders && !string.IsNullOrEmpty(sch = Headers["x-forwarded-proto"]))
		{
			if (!sch.EndsWith(":"))
			{
				sch += ":";
			}
		}
		else
		{
			sch	= C.IsSecure ? "https:" : "http:";
		}

		// The Host header is used as received, and the query is re-encoded from the parsed
		// collection, so it may differ in form from the received text.
		string urlstring = sch + "//" + Headers["host"] + Path;

		if (0 < QueryString.Count)
		{
			urlstring += "?" + UriConverter.EncodeQueryString(QueryString);
		}

		result = new Uri(urlstring);

		return result;
	}

	internal	HttpContext5262		C { get; }

	/// <summary>
	/// Parsed Content-Length; stays 0 for chunked requests and for missing or unparseable values.
	/// </summary>
	private readonly int _contentlength;
	private          Stream? _body;
}
