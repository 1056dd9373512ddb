/*
 * Obtains a repository host certificate in two stages: proving control of the host name to the
 * host verification service, then requesting a certificate for an RSA key. RequestCertificate
 * drives the sequence: it initiates verification, registers this object as handler of a local HTTP
 * listener, asks the service to verify, then sends the certificate request with the returned
 * access token and the private key. The listener, service URL and key are built lazily on first
 * use, so HostName, HostIPAddress, HostPort, NumberOfBits and any existing credential must be set
 * before RequestCertificate runs.
 */
#define xTRACE
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Common;
using Security.Context;
using DORLERIA.Security;
using DORLERIA.Security.Abstract;
using Communication.Interfaces;
using Communication.Server.HTTP;
using Newtonsoft.Json;
using Security.P4989;
using System.Web;
using System.Net;


namespace DRATAVEL.Setup
{
	/// <summary>
	/// Requests a repository host certificate through the P4989 host verification and P4671 certificate services.
	/// </summary>
	public sealed class CUBERepositoryCertReq: Communication.Interfaces.IHttpHandler, IDisposable
	{
		/// <summary>
		/// Created and started on first access to Server, which first happens inside
		/// RequestCertificate.
		/// </summary>
		private readonly Lazy<HttpServer> _server;
		private ISecurityContext _existingcredential;
		private readonly Lazy<string> _serviceurl;
		/// <summary>
		/// Evaluated once; after that WithExistingCredential is refused, since the key choice is
		/// fixed.
		/// </summary>
		private readonly Lazy<RSA> _privatekey;

		public CUBERepositoryCertReq()
		{
			_server=new Lazy<HttpServer>(ValidateServer);
			_serviceurl=new Lazy<string>(ValidateServiceURL);
			_privatekey=new Lazy<RSA>(ValidatePrivateKey);
			CertificateServiceLocation=new Uri("https://certificates.example/ca4663/");
			// Default key size used only when a new key is generated.
			this.NumberOfBits=2048;
		}

		public Uri CertificateServiceLocation
		{get; set;}
		public string HostName
		{get; set;}
		public string HostIPAddress
		{get; set;}
		public int HostPort
		{get; set;}
		public int NumberOfBits
		{get; set;}
		private HttpServer Server
		{
			get {return _server.Value;}
		}
		private string ServiceURL
		{
			get {return _serviceurl.Value;}
		}
		private HostVerificationResponse InitR
		{
			get; set;
		}
		public RSA PrivateKey
		{
			get {return _privatekey.Value;}
		}
		private Boolean ShowValidation
		{
			get {return ClassTrace.IsTraceEnabled(typeof(CUBERepositoryCertReq));}
		}
		public override String ToString() => GetType().Name;

		/// <summary>
		/// Define whether to trace an event with specific data.
		/// </summary>
		private void Trace(Boolean condition, LogSeverity severity, String message, params Object[] data)
		{if(condition) {
			Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
		}}

		/// <summary>
		/// Define whether to trace an event with specific data.
		/// </summary>
		private void Trace(Boolean condition, String message, params Object[] data)
		{if(condition) {
			Trace(true, LogSeverity.Verbose, message, data);
		}}

		public void Dispose()
		{
			// Only a listener that was actually created is disposed, so disposing never starts
			// one.
			if(_server.IsValueCreated) {
				_server.Value.Dispose();
			}
		}
		public CUBERepositoryCertReq WithExistingCredential(ISecurityContext existing)
		{
			// Must be called before PrivateKey is first read, otherwise the existing credential
			// could no longer change which key is used.
			if(_privatekey.IsValueCreated) {
				throw new InvalidOperationException("E5023-05: credential was already evaluated.");
			}
			this._existingcredential=existing;
			return this;
		}
		private HttpServer ValidateServer()
		{
			var h=new HttpServer();
			h.Port=HostPort;
			h.UseIP4EndPoint = true;
			// IPAddress.Parse throws on a null or malformed HostIPAddress; the error surfaces at
			// the first Server access.
			h.Address=System.Net.IPAddress.Parse(HostIPAddress);
			h.HostName=HostName;
			Trace(true, "M4992-03: repository verification server listening on " +(h.Address?.ToString())+":"+h.Port.ToString()+ " ...");
			// The listener is started before any handler is mapped; RequestCertificate adds the
			// mapping right after.
			h.Start();
			return h;
		}
		private String ValidateServiceURL()
		{
			var f="https://"+HostName+":"+HostPort.ToString()+"/";
			Trace(ShowValidation, "M4989-10: using service-url "+f.Quote()+".");
			return f;
		}
		private RSA ValidatePrivateKey()
		{
			RSA rsa;
			var ncheck=false;
			// An existing credential supplies its key; it must contain an RSA private key or the
			// evaluation fails.
			if(_existingcredential!=null) {
				rsa=_existingcredential.GetX509Certificate2().GetRSAPrivateKey();

				if(rsa==null) {
					throw new InvalidOperationException("E5045-03: credential exists, private key unavailable.");
				}
			}
			else {
				Trace(true, LogSeverity.Debug, "M5013-17: RSA key-pair generating ...");
				// Mono drops a key one of whose private parameters begins with a zero byte when a
				// certificate takes it, so the issued certificate would come back without it: such a
				// key is made again.
				do {
					// Each pass creates a fresh key of NumberOfBits; the loop exits once a one-day
					// throwaway self-signed certificate made with it reports a private key.
					rsa=RSA.Create(NumberOfBits);
					rsa.ExportParameters(true);
				} while(!new CertificateRequest("CN="+HostName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1)).HasPrivateKey);
				ncheck=true;

				Trace(true, LogSeverity.Debug, "M5013-17: RSA key-pair created:", rsa.GetKeyInfo().ToDebugString());
			}
			// ncheck tells the log whether the key was generated here or taken from the existing
			// credential.
			Trace(true, LogSeverity.Information, "M5125-09: CUBE repository private-key "+( ncheck ? "created" : "loaded" )+":", rsa.GetKeyInfo().ToDebugString());
			return rsa;
		}
		public async Task<X509Certificate2Collection> RequestCertificate()
		{
			var hv=new P4989HostVerificationClient();
			hv.Location=CertificateServiceLocation;
			// The same service URL goes to the verification service and, below, into the
			// certificate request.
			hv.ServiceURL=this.ServiceURL;

			// initiate connection attempt
			await hv.Initiate();
			// InitR must be set before the handler mapping on the next line, because
			// ProcessRequest answers from it.
			InitR=hv.Response;

			// establish response handler for verification by P4989
			Server.AddHandlerMapping("/", this);

			// issue request to verify, listen for successful response from P4989
			await hv.Verify();

			var cr=new P4671CertificateRequest();
			cr.UserName=HostName;
			cr.Location=CertificateServiceLocation;
			// The access token was bound by Initiate, and Verify must have succeeded before the
			// request is sent.
			cr.AccessToken=hv.AccessToken;
			// Reading PrivateKey here triggers key loading or generation if it has not happened
			// yet.
			cr.PrivateKey=PrivateKey;
			cr.WithRepository(ServiceURL);

			// request the host certificate
			var result=await cr.Execute();

			Trace(true, "M4990-09: CUBE repository certificate acquired:\n"+result.ToDebugString());

			return result;
		}

#region implementation: IHttpHandler
		void Communication.Interfaces.IHttpHandler.ProcessRequest(HttpContextBase context)
		{
			var rq=context.Request;
			var rs=context.Response;
			var path=PathBuilder.Parse(rq.FilePath);
			Trace(true, "R4989-28: activation handler "+path.ToRootedPath()+ " ...");
			var initr=InitR;
			// Only a single-segment path equal to the verification file name gets the code; any
			// other path, or a request before Initiate has stored its reply, gets 404.
			if(initr!=null && 1==path.Count && path.First()==initr.VerificationFileName) {
				rs.ContentType="text/plain";
				rs.Write(initr.VerificationCode);
				rs.StatusCode=200;
			}
			else {
				rs.StatusCode=404;
			}
		}
#endregion
	}
}
