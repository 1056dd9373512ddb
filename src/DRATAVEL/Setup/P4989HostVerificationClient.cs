/*
 * Client for the host verification exchange: Initiate posts a verify-initiate request and keeps
 * the decoded reply, whose verification code the caller must then serve, and Verify posts
 * verify-promote to ask the service to complete the check. Both requests are built by
 * CreateEncodedRequest as JSON carrying ServiceURL, the action and a nonce fixed per instance, so
 * both calls on one instance send the same nonce. Initiate must run first, as it sets Response and
 * AccessToken.
 */
#define xTRACE
using System;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Common;
using DORLERIA.Security.Abstract;
using Newtonsoft.Json;
using Security.P4989;
using Http=System.Net.Http;

namespace DRATAVEL.Setup
{
	/// <summary>
	/// Client-side access to the P4989 service for hostname verification.
	/// </summary>
	public class P4989HostVerificationClient: DigidServiceClient
	{
		public HostVerificationResponse Response
		{get; private set;}
		public String ServiceURL
		{get; set;}
		public String ClientNonce
		{get;}
		public String ContentType
		{
			get {return "application/vnd.altatro.hvp";}
		}

		public P4989HostVerificationClient()
		{
			// Created once in the constructor and reused by every request of this instance.
			ClientNonce=CreateNonce(16);
		}

		/// <summary>
		/// Initiate the host verification process.
		/// </summary>
		public async Task Initiate()
		{
			var client=CreateHttpClient();

			// probe the service location
			var rh=await client.GetAsync(this.Location);
			// The plain GET checks that the service answers before the initiation is posted.
			rh.EnsureSuccessStatusCode();

			// request verification initiation
			var input=CreateEncodedRequest("verify-initiate");
			rh=await client.PostAsync(this.Location, input);
			rh.EnsureSuccessStatusCode();
			EnsureJsonContentType(rh);

			// decode reply
			var output=await rh.Content.ReadAsStringAsync();
			Trace(true, "M4989-05: HOSTV client ----> (initiate)", output);
			this.Response=JsonConvert.DeserializeObject<HostVerificationResponse>(output);

			// bind response AccessToken
			if(Response.AccessToken!=null && Response.VerificationCode!=null) {
				AccessToken=Response.AccessToken;
			}
			else {
				throw new ApplicationException("E4989-03: host verification request was not satisfied.");
			}
		}
		void EnsureJsonContentType(Http.HttpResponseMessage rh)
		{
			long max=65536L;
			// A missing Content-Length compares as false and passes; only a declared length above
			// 65536 is rejected, e.g. 70000 throws.
			if(rh.Content.Headers.ContentLength>max) {
				throw new ApplicationException("E4989-29: response content overflow.");
			}
			var mt=rh.Content.Headers.ContentType?.MediaType;
			// Accepts only generic JSON or the service's own media type.
			switch(mt) {
				case "application/json":
				case "application/vnd.altatro.hvp":
					break; //pass
				default:
					throw new ApplicationException("E4989-29: response content-type mismatch ("+mt+").");
			}
		}
		public async Task Verify()
		{
			var client=CreateHttpClient();

			var input=CreateEncodedRequest("verify-promote");
			var rh=await client.PostAsync(this.Location, input);
			rh.EnsureSuccessStatusCode();

			var output=await rh.Content.ReadAsStringAsync();
			Trace(true, "M4989-17: HOSTV client ----> (promote)", output);
			var response=JsonConvert.DeserializeObject<HostVerificationResponse>(output);
			// Any disposition other than 1 counts as failure and carries the service's error
			// message.
			if(1!=response.Disposition) {
				var emsg=response.ErrorMessage;
				throw new ApplicationException("E4989-27: host verification failed:\n"+emsg);
			}
		}
		private Http.HttpContent CreateEncodedRequest(String action)
		{
			Http.HttpContent content;
			var request=new HostVerificationRequest();
			request.ServiceURL=this.ServiceURL;
			request.ClientNonce=this.ClientNonce;
			request.Action=action;

			var c1=JsonConvert.SerializeObject(request);
			// Sent as UTF-8 with the service-specific media type from ContentType.
			content=new Http.StringContent(c1, System.Text.Encoding.UTF8, ContentType);
			Trace(true, "M4989-05: HOSTV client <----  to "+Location.ToString().Quote()+ " ...", c1);
			return content;
		}
	}
}
