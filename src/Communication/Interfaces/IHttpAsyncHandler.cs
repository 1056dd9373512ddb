#pragma warning disable CS1591

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Newtonsoft.Json;
using Communication.Interfaces.HTTP;
using Communication.Server.HTTP.Abstract;

namespace Communication.Interfaces
{
	/// <summary>
	/// The only handler shape the connection context can invoke; EndProcessRequest is called from
	/// the completion callback.
	/// </summary>
	public interface IHttpAsyncHandler
	{
		bool IsReusable { get; }

		IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData);

		void EndProcessRequest(IAsyncResult result);
	}

	public interface IHttpAsyncHandlerTimeout : IHttpAsyncHandler
	{
		int DurationLimit { get; }
	}

	public interface IHttpExceptionStatus
	{
		int Status { get; }
	}

	/// <summary>
	/// Stores two agent's UPNs, a shared session key and a shared secret for serialization.
	/// </summary>
	
	public class SharedSessionDescriptor : IWebSessionSerializable
	{
		/// <summary>
		/// Stored as session data, so it holds key material that must stay out of logs.
		/// </summary>
		public string				OwnUPN;							// UPN of a local agent.
		public string				OtherUPN;						// UPN of a remote agent.
		public byte[]				SharedSessionKey;				// A shared session key for both agents.
		public byte[]				SharedSecret;					// Another shared secret for both agents.
		public byte[]				OtherCertificate;
	}
}
