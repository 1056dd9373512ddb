/*
 * Builds a metadata snapshot from an HTTP response by copying its content length and reading the
 * ETag, Last-Modified and Content-Type headers by name. The last-modified time is converted to UTC
 * when it parses.
 */
using System;
using System.Net;

namespace Communication.Client.DAV.Data
{
    public class DAVHeadInfo
	{
		public string ETag { get; set; }
		public long ContentLength { get; set; }
		public DateTime? LastModified { get; set; }
		public string ContentType { get; set; }


		public DAVHeadInfo(HttpWebResponse webres)
		{
			ContentLength = webres.ContentLength;
			ETag = webres.Headers["etag"];

			DateTime tmp;
			string lastModified = webres.Headers["last-modified"];
			// A missing or unparseable header fails TryParse, so LastModified stays null.
			if (DateTime.TryParse(lastModified, out tmp))
				LastModified = tmp.ToUniversalTime();
			ContentType = webres.Headers["content-type"];
		}
	}
}
