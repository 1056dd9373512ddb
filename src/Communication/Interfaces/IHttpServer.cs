/*
 * Declares the settings of one HTTP server instance: binding address and port, label, logging
 * directory and switch, listener port retry, proxy header use, host name and certificate. It also
 * registers a handler object for a path. It extends the service control and network server
 * contracts and carries the ObjectFactory attribute.
 */
using System.Net;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.SessionState;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Common;
using Communication.Exceptions;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;

namespace Communication.Interfaces
{
	/// <summary>
	/// HTTP server instance.
	/// </summary>

	[ObjectFactory]
	public interface IHttpServer : IServerServiceControl, INetworkServer
	{
		bool						UseIP4EndPoint							{ get; set; }
		IPAddress					Address									{ get; set; }
		int							Port									{ get; set; }
		string						Label									{ get; set; }
		string						LogDirectory							{ get; set; }
		bool						EnableLogging							{ get; set; }
		bool						EnableListenerPortRetry					{ get; set; }
		bool						EnableProxyHeaders						{ get; set; }
		string						HostName								{ get; set; }
		/// <summary>
		/// Typed as object; HttpContext5262 counts any non-null value as secure and negotiates TLS
		/// when it is an X509Certificate2.
		/// </summary>
		object						ServerCertificate						{ get; set; }

		void AddHandlerMapping(string path, object routehandler);
	}
}
