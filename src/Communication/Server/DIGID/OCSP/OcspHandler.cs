/*
 * Serves OCSP over HTTP. ProcessRequest reads a GET request from a base64 argument in the URL
 * path, or a POST request from its body, and parses it as BER into an OcspRequest. It hands that
 * request to a new OcspServerContext built from Authority and writes the encoded response with
 * status 200. Any exception on that path is logged and the status is set to 400. A performance
 * event times every transaction, and a summary log with the pretty-printed request and response is
 * written on failure or when verbose tracing is on.
 */
using System;

using System.Linq;

using DORLERIA.Security;

using QUASADEX;

using Serialization.BER;
using Common;
using Common.Statistics;

using Communication.Interfaces;
using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Diagnostics;

using static Common.ClassTrace;

namespace Communication.Server.DIGID.OCSP {
	public class OcspHandler : CommonHandlerBase, IHttpHandler {
		public IP4671CertificateAuthority Authority {
			get; set;
		}

		public OcspHandler() {

		}

		private Boolean ShowIO    => ClassTrace.IsTraceEnabled(typeof(OcspIOTraceFlag));

		public void ProcessRequest(System.Web.HttpContextBase context) {
			var            rrequest = null as OcspRequest;
			var           rresponse = null as OcspResponse;
			var           bperf = new PerformanceEvent("DIGID.DSCA.OCSP.Handler.Transaction");
			// Keeps the caught exception so the finally block can choose Error severity and always
			// log failed transactions.
			var           e = null as Exception;
			try {
				rrequest               = RequestRead(context.Request);
				rresponse              = new OcspServerContext(Authority).Transact(rrequest);
				ResponseSend(context.Response, rresponse);
			} catch (Exception ex) {
				              e  = ex;
				Log.CreateError().WithHeader("E5034-09: OCSP handler error: " + ex.Message).WithExceptionData(ex).Submit();
				context.Response.StatusCode = 400;
			} finally {
				bperf.Dispose();
				// rrequest is still null when reading or parsing failed. Otherwise the first
				// CertID's issuer key hash and issuer name hash, in hex, are appended to the log
				// header to identify the queried issuer.
				var x  = rrequest == null ? null : rrequest.Requests?.FirstOrDefault();
				var xi = null as String;
				if (x != null) {
				    xi = " (" + new String[] { x.IssuerKeyHash.ToHex(), x.IssuerNameHash.ToHex() }.ToSeparatorList() + ")";
				}
				if (e != null || ShowVerbose) {
                    Log.Create(e == null ? LogSeverity.Information : LogSeverity.Error).WithEventCode("DIGID.DSCA.OCSP.Handler.Transaction").WithHeader("R5042-05: OCSP transaction " + context.Response.StatusCode + xi + ":").WithData(rrequest?.Node?.ToPrettyString()).WithData(rresponse?.TbsResponse?.ToPrettyString()).WithData(rresponse?.ResponderChain?.ToDebugString()).WithData(rresponse?.Node?.ToPrettyString()).WithExceptionData(e).Submit();
				}
			}
		}

		private OcspRequest RequestRead(System.Web.HttpRequestBase request) {
			var               code = null as String;
			var              bytes = null as Byte[];
			// Only GET and POST are accepted. Any other method throws, and ProcessRequest turns
			// that into status 400.
			switch (request.HttpMethod) {
				case "GET": { 
					     code = ExtractArgumentEncoded(request.Path);
					    // An argument that is not valid base64 throws here and also ends as status
					    // 400.
					    bytes = Convert.FromBase64String(code);
					break;
				}
				case "POST": { 
					     bytes = request.InputStream.ReadAllBytes();
					break;
				}
				default: {
					throw new NotSupportedException("E5034-06: method " + request.HttpMethod + " was not supported.");
				}
			}
			var            node = null as BERNode;
			try { 
				           node = BERNode.Parse(bytes);  
			} catch (Exception e) { 
				Log.CreateError()
				  .WithHeader("E5040-02: OCSP request parsing error:")
				  .WithData(request.Path)
				  .WithData(Common.HexDump.Convert(bytes, 16))
				  .WithExceptionData(e)
				  .Submit();   
				// Rethrown after the raw bytes are logged as a hex dump, so the handler still
				// answers 400 and logs the failure a second time.
				throw e.PreserveStackTrace();  
			}
            if (ShowIO) Log.Create(LogSeverity.Information).WithHeader("U5033-17: OCSP ====> " + bytes.Length + " bytes:").WithData(node.ToPrettyString()).Submit();
			var         result = new OcspRequest(node);
			return      result;
		}

		/// <summary>
		/// Strips Prefix and then any leading slashes from the request path, leaving the encoded
		/// request. For example, Prefix "/ocsp" and path "/ocsp/abc" give "abc". When Prefix is
		/// non-empty, a path that does not start with it throws FileNotFoundException.
		/// </summary>
		private String ExtractArgumentEncoded(String argument) {
			if (!String.IsNullOrEmpty(Prefix)) { 
				if (  argument.StartsWith(Prefix)) {
					  argument = argument.Substring(Prefix.Length);
				} else {
					throw new System.IO.FileNotFoundException("E5034-02: bad virtual-path.");
				}
			}
			        argument = argument.TrimStart('/');
			return  argument;
		}

		private void ResponseSend(System.Web.HttpResponseBase response, OcspResponse rocsp) {
		var          node = rocsp.Node;
		// The complete encoding, outer tag and length included, becomes the response body.
		var          body = node.GetOuterBytes();
            if (ShowIO) Log.Create(LogSeverity.Information).WithHeader("U5033-17: OCSP <==== " + body.Length + " bytes:").WithData(node.ToPrettyString()).Submit();
			response.StatusCode      = 200;
			response.ContentType     = "application/ocsp-response";
			response.OutputStream.Write(body);
		}

	}
}
