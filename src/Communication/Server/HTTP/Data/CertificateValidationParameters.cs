using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Communication.Server.HTTP.Data
{
	/// <summary>
	/// Client certificate of a TLS handshake, handed to the server's validation.
	/// </summary>

	public class CertificateValidationParameters
	{
		public X509Certificate2		Certificate		{ get; set; }
		public X509Chain			Chain			{ get; set; }
		public EndPoint				ClientIP		{ get; set; }
	}
}
