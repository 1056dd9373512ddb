using System;

using Common;

namespace Communication.Server.DIGID.Abstract
{
	/// <summary>
	/// Base for factories that build service URIs under ServiceHost; a null host throws at
	/// construction.
	/// </summary>
	internal abstract class CertificateFactory
	{
		public String ServiceHost { get; }

		public CertificateFactory(String servicehost)
			=> ServiceHost = servicehost ?? throw new ArgumentNullException();

		protected Uri GetServiceURI(String service)
		{
			return new Uri("http://" + ServiceHost + "/" + service + "/");
		}
	}
}
