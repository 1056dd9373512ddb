using System;
using Newtonsoft.Json;
using Communication.Server.HTTP;
using Common;
using Communication.Interfaces;
using Communication.Server.HTTP.X5262;
using Communication.Server.HTTP.Writers;
using Communication.Server.HTTP.WebSockets;
using Communication.Server.HTTP.SQL;
using Communication.Exceptions;

namespace Communication.Configuration.Components
{
	/// <summary>
	/// Wrapper for types defined in the SERVER.HTTP library. These are only defined in the scope of this file.
	/// </summary>

	internal class SERVER_HTTP_ComponentTypeSet
	{
		/// <summary>
		/// Listing a type here places it in this component's type set.
		/// </summary>
		private static readonly Type[]		_types =
		[
			typeof(IWebHandlerProcessSession),
			typeof(IHttpHandler),
			typeof(IWebHandlerWithSessionSupport),

			// HTTP interface

			typeof(Communication.Server.HTTP.HttpServer),

			// MIF extensions

			typeof(Communication.Server.HTTP.HttpServerMif),

			// HTTP Handler operations

			typeof(Communication.Server.HTTP.WebSockets.WebSocketProtocol),
			typeof(Communication.Server.HTTP.WebSockets.WebSocketHandlerHelper),
			typeof(Communication.Server.HTTP.HttpHandlerWrapperFactory),
			typeof(Communication.Interfaces.HttpVirtualPath),

			// Writers

			typeof(HttpChunkedWriter),

			// Session Manager

			typeof(Communication.Server.HTTP.SQL.SqlWebSessionManagerSchema),

			// Session data serializer

			typeof(Communication.Server.HTTP.SessionDataSerializer),

			// Exceptions

			typeof(WebSessionAuthenticationException),
			typeof(WebSocketHandlerHelper),
			typeof(HttpUserAgentQualifier),
		];
	}
}
