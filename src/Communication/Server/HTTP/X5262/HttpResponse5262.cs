using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Common;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation;
using Newtonsoft.Json;

namespace Communication.Server.HTTP.X5262;

/// <summary>
/// Implementation of <see cref="HttpResponseBase"/> on top of raw stream with chunked encoding when buffering is deactivated.
/// </summary>

internal class HttpResponse5262 : HttpResponseBase
{
	public override int StatusCode
	{
		get => _statuscode;
		set => _statuscode = value;
	}

	public override string Status
	{
		get => GetStatusString();
		set => SetStatusString(value);
	}

	public override string	ContentType			{ get { return _contenttype;	} set { _contenttype = value; } }
	public override Stream	OutputStream		{ get { return GetOutputStream(); } }
	public override NameValueCollection Headers	{ get; }
	public override bool	HeadersWritten		{ get { return _headerswritten; } }
	public override bool	BufferOutput		{ get; set; }

	public override string	RedirectLocation	{ get; set; }
	public override string StatusDescription	{ get; set; }

	internal HttpContext5262	C				{ get { return _request.C; } }

	/// <summary>
	/// Defaults: status 200 and buffered output, so a handler that writes nothing still gets "200
	/// OK" with Content-Length 0.
	/// </summary>
	public HttpResponse5262(HttpRequest5262 request)
	{
		_request		= request;
		_statuscode		= 200;
		Headers			= new NameValueCollection();
		BufferOutput	= true;
	}

	public override void Write(string s)
	{
		WriteCommon(Encoding.UTF8.GetBytes(s));
	}

	public override void AddHeader(string name, string value)
		=> Headers[name]	= value;

	/// <summary>
	/// Write all accumulated output from this response.
	/// </summary>

	internal async Task OnHandlerCompleted()
	{
		if (_body != null)
		{
			EnsureHeadersWritten();
		}
		else if (_chunked != null)
		{
			// Send zero-length chunk to terminate client reading

			await _chunked.EmitChunk(new byte[0], 0, 0);
		}
		else
		{
			// No output stream was ever requested: headers only, with Content-Length 0 when
			// buffering is on.
			EnsureHeadersWritten();
		}

		_body?.Dispose();
		_body = null;

		_chunked?.Dispose();
		_chunked = null;
	}

	public override void BinaryWrite(byte[] arg)
		=> OutputStream.Write(arg);

	public override void SetCookie(HttpCookie cookie)
	{
		throw new NotImplementedException();
	}

	public override void Redirect(string url)
	{
		throw new NotImplementedException();
	}

	private Stream GetOutputStream()
	{
		Stream	result;

		// BufferOutput must be settled before the first write; switching it afterwards mixes
		// buffered and chunked output.
		if (BufferOutput)
		{
			// Buffer response until entire response is complete. Then send it with and set content length.

			_body	= _body ?? new MemoryStream();
			result	= _body;
		}
		else
		{
			// Send response as a chunked response. Length is not known in advance.

			EnsureHeadersWritten();
			// The chunked stream is created only once, so repeated OutputStream calls share one
			// chunk sequence.
			result	= _chunked ??= new ChunkedWriteStream(this);
		}

		return new ContentWriteStream(result);
	}

	private void WriteCommon(byte[] bytes)
	{
		if (BufferOutput)
		{
			_body	= _body ?? new MemoryStream();

			_body.Write(bytes);
		}
		else
		{
			EnsureHeadersWritten();

			// Unbuffered Write goes through the shared chunked stream, matching the chunked
			// encoding the headers announce.
			OutputStream.Write(bytes);
		}
	}

	private void EnsureHeadersWritten()
	{
		MemoryStream?		buffer = null;

		// Headers are sent at most once; later calls do nothing, so header changes after this
		// point never reach the client.
		if (_headerswritten)
		{
			return;
		}

		try
		{
			// Ensure content type is set in headers. The custom property ContentType is version of the header field "Content-Type".
			// Set this field before emitting the headers.

			if (_contenttype != null)
			{
				Headers["Content-Type"] = _contenttype;
			}

			// An actual output buffer will be sent with a known size. If we are not going to be buffering the content then
			// we will use a chunked transfer encoding that works with an unknown size.

			if (BufferOutput)
			{
				// The length is the buffered body's byte count, for example 1024 after writing
				// 1024 bytes, or 0 when nothing was written.
				Headers["Content-Length"] = (_body?.Length ?? 0).ToString();
			}
			else
			{
				Headers["Transfer-Encoding"] = "chunked";
			}

			// Generate status line and headers

			buffer	= EmitHeaders(GenerateStatusLine(), Headers);

			C.Trace(C.ShowIO || C.ShowHeaders, LogSeverity.Report, "M5262-09: HTTP <==== response " + StatusCode + " header:", Headers.ToDebugString(), HexDump.Convert(buffer));

			buffer.Position = 0;

			// Send the headers now

			buffer.CopyTo(_request.C.IO);

			// Set before the body is copied, so a failure while copying does not resend the
			// headers.
			_headerswritten = true;

			// If content is not going to be buffered then after the headers we are done.

			if (_body != null)
			{
				_body.Position = 0;

				C.Trace(C.ShowIO , LogSeverity.Report, "M5262-13: HTTP <---- response data " + _body.Length + " bytes (buffered):", HexDump.Convert(_body));

				// Now that the headers have been sent, write out the content buffer

				_body.Position = 0;
				_body.CopyTo(_request.C.IO);
			}
		}
		finally
		{
			buffer?.Dispose();
		}
	}

	public static MemoryStream EmitHeaders(string statusline, NameValueCollection headers)
	{
		var ms = new MemoryStream();

		ms.Write(Encoding.ASCII.GetBytes(statusline));

		// Each key yields one line; values that were added more than once are joined with commas
		// by the collection.
		foreach (var key in headers.AllKeys)
		{
			string v = headers[key] ?? string.Empty;

			string line = key + ": " + v + "\r\n";

			byte[] buf = Encoding.ASCII.GetBytes(line);

			ms.Write(buf, 0, buf.Length);
		}

		// End of headers

		ms.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);

		ms.Position = 0;

		return ms;
	}

	private void SetStatusString(string value)
	{
		// Only a three-digit code is accepted; input that does not match leaves both code and
		// reason unchanged. "404 Gone" sets 404 with reason "Gone".
		Match		match	= Regex.Match(value, @"(?<code>\d{3})(\s+(?<reason>.*)?)");

		if (match.Success)
		{
			_statuscode		= int.Parse(match.Groups["code"].Value);
			_reasontext		= match.Groups["reason"].Success ? match.Groups["reason"].Value : null;
		}
	}

	private string GenerateStatusLine()
	{
		return "HTTP/1.1" + " " + GetStatusString() + "\r\n";
	}

	private	string GetReasonString()
	{
		string	r;

		if (_reasontext != null)
		{
			return _reasontext;
		}
		else if (ReasonPhrases.TryGetValue(_statuscode, out r))
		{
			return r;
		}
		else
		{
			return "Unknown";
		}
	}

	private	string GetStatusString()
	{
		string reason = GetReasonString();
		// D3 pads codes to three digits, for example 200 gives "200 OK" and 599 gives "599
		// Unknown".
		string	text = _statuscode.ToString("D3") + " " + reason;

		return text;
	}

	private static readonly Dictionary<int, string> ReasonPhrases = new ()
	{
		{ 200, "OK" },
		{ 201, "Created" },
		{ 204, "No Content" },
		{ 207, "Multi-Status" },
		{ 301, "Moved Permanently" },
		{ 302, "Found" },
		{ 400, "Bad Request" },
		{ 401, "Unauthorized" },
		{ 403, "Forbidden" },
		{ 404, "Not Found" },
		{ 409, "Conflict" },
		{ 412, "Precondition Failed" },
		{ 500, "Internal Server Error" }
	};

	private           int					_statuscode;
	private           string				_contenttype;
	private           bool					_headerswritten;
	private	readonly HttpRequest5262	_request;
	private	          ChunkedWriteStream?	_chunked;
	private           MemoryStream?			_body;
	private	          string?				_reasontext;
}
