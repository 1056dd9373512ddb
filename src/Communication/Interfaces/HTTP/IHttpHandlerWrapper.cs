using System;
using System.Web;
using Common;
using Communication.Interfaces;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;

namespace Communication.Interfaces.HTTP
{
	/// <summary>
	/// Interface to be extended by the custom handler wrapper (the wrapper used to wrap instances of handlers).
	/// </summary>

	public interface IHttpHandlerWrapper : IWebHandlerProcessSession, IWebHandler, IServiceProvider
	{
		Type						HandlerType		{ get; set; }
	}

	/// <summary>
	/// Web server request call wrapper factory for selected handler.
	/// </summary>

	[ObjectFactory]
	public interface IHttpHandlerWrapperFactory
	{
		/// <summary>
		/// Create wraps a handler instance for dispatch.
		/// </summary>
		IHttpHandlerWrapper Create(object handler, object context);
	}

	/// <summary>
	/// Handler which can call into server itself to service the call.
	/// </summary>
	public interface IHttpCallHandlerWrapper : IHttpHandlerWrapper, IWebHandlerProcessSession, IWebHandler, IServiceProvider
	{
		void Process(IHttpCallContext call);
	}

}
