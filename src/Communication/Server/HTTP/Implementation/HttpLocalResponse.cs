using System.Text.RegularExpressions;
using System.Web;
using Communication.Server.HTTP.Abstract;
using Communication.Server.HTTP.Implementation.Response;

namespace Communication.Server.HTTP.Implementation
{
	/// <summary>
	/// Response of the local HTTP server to one request of a connection context: status and
	/// content type here, headers, cookies and content in the layers below.
	/// </summary>

	public class HttpLocalResponse : HttpResponse0Z
	{
		private readonly HttpContextLocal	_context;
		private readonly HttpLocalRequest	_request;
		private string						_description;

		public HttpLocalResponse(HttpContextLocal context, HttpLocalRequest request)
		{
			_context = context;
			_request = request;
			StatusCode = 200;
		}

		protected override HttpContextLocal	Context		=> _context;
		protected override HttpLocalRequest	Request		=> _request;

		/// <summary>
		/// HTTP/1.0 clients do not know chunked transfer, so their responses are always buffered.
		/// </summary>
		protected override bool IsChunkedTransferEncodingSupported => _request?.Version != "HTTP/1.0";

		public override int		StatusCode			{ get; set; }
		public override string	ContentType			{ get; set; }

		/// <summary>
		/// Without a description of its own the standard reason phrase of the code is used.
		/// </summary>
		public override string StatusDescription
		{
			get => _description ?? HttpWorkerRequest.GetStatusDescription(StatusCode);
			set => _description = value;
		}

		/// <summary>
		/// The status line's text, for example "404 Not Found"; a value not starting with three
		/// digits is ignored.
		/// </summary>
		public override string Status
		{
			get => StatusCode + " " + StatusDescription;
			set
			{
				var m = Regex.Match(value ?? "", @"^(?<code>\d{3})(\s+(?<reason>.*))?$");
				if (m.Success)
				{
					StatusCode = int.Parse(m.Groups["code"].Value);
					_description = m.Groups["reason"].Success ? m.Groups["reason"].Value : null;
				}
			}
		}

		/// <summary>
		/// The handler has finished writing: the response goes out whole or ends its chunks.
		/// </summary>
		internal void FinishWrite() => QueueEvent(new WriteFinishEvent());

		internal void Cleanup() => QueueEvent(new CleanupEvent());
	}
}
