/*
 * Plain holder for an HTTP request's method, virtual path and both endpoint addresses.
 */
namespace Communication.Interfaces.HTTP
{
	public class HttpContextInformation
	{
		public string				HttpMethod;
		public string				VirtualPath;
		public string				LocalAddress;
		public string				RemoteAddress;
	}
}
