/*
 * Declares a handler that processes a whole HTTP context, plus the arguments and delegate for
 * certificate trust events.
 */
using System;
using System.Web;

namespace Communication.Interfaces
{
	public interface IWebHandlerProcess : IWebHandler
	{
		void Process(HttpContextBase context);
	}

	public class HttpCertificateEventArgs : EventArgs
	{
		public object		Certificate;
		public bool			IsTrusted;
	}

	public delegate void HttpCertificateEventHandler(object sender, HttpCertificateEventArgs e);
}
