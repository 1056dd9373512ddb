/*
 * Pairs an HTTP status code with a lock token string.
 */
using System.Net;

namespace Communication.Client.DAV.Data
{
    public class DAVLockResult
	{
		public HttpStatusCode StatusCode { get; set; }
		public string Token { get; set; }
	}
}
