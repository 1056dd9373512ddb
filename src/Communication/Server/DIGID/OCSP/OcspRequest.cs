using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Serialization.BER;

namespace Communication.Server.DIGID.OCSP {
	// RFC6960
	// RFC2560
	/*
	  OCSPRequest     ::=     SEQUENCE {
		   tbsRequest                  TBSRequest,
		   optionalSignature   [0]     EXPLICIT Signature OPTIONAL }
	 
		 TBSRequest      ::=     SEQUENCE {
		   version             [0]     EXPLICIT Version DEFAULT v1,
		   requestorName       [1]     EXPLICIT GeneralName OPTIONAL,
		   requestList                 SEQUENCE OF Request,
		   requestExtensions   [2]     EXPLICIT Extensions OPTIONAL }
	 
		 Signature       ::=     SEQUENCE {
		   signatureAlgorithm          AlgorithmIdentifier,
		   signature                   BIT STRING,
		   certs               [0] EXPLICIT SEQUENCE OF Certificate OPTIONAL }
	 
		 Version         ::=     INTEGER  {  v1(0) }
	 
		 Request         ::=     SEQUENCE {
		   reqCert                     CertID,
		   singleRequestExtensions     [0] EXPLICIT Extensions OPTIONAL }
	 
		 CertID          ::=     SEQUENCE {
		   hashAlgorithm               AlgorithmIdentifier,
		   issuerNameHash              OCTET STRING, -- Hash of issuer's DN
		   issuerKeyHash               OCTET STRING, -- Hash of issuer's public key
		   serialNumber                CertificateSerialNumber }
	 */
	 
	internal class Extension {
		public  ObjectIdentifier       ID;
		public  Boolean            Critical;
		public  BERNode             Content;
		public  BERNode                Node;
	}

	/// <summary>
	/// A read-only view over a parsed OCSP request. The parts are decoded lazily, so malformed
	/// input throws only when Requests or Extensions is first read.
	/// </summary>
	internal class OcspRequest {
		private readonly Lazy<Request[]>           _requests;
		private readonly Lazy<Extension[] >      _extensions;
		private readonly Lazy<BERNode >          _tbsrequest;

		public Extension [] Extensions => _extensions.Value;
		public BERNode        Node     { get; }
		public Request[] Requests => _requests.Value;
		private BERNode TbsRequest => _tbsrequest.Value;

		public OcspRequest(BERNode node) { 
			         Node = node;
			_tbsrequest = new Lazy<BERNode>(ValidateTbsRequest);
			_requests   = new Lazy<Request[]>(() => ValidateRequests().ToArray());
			_extensions = new Lazy<Extension[] >(() => ValidateExtensions().ToArray());
		}

		private BERNode ValidateTbsRequest() {
			return Node.Nodes[0];
		}

		private IEnumerable<Request> ValidateRequests() {
			var   requestlist = null as BERNode;
			// Version and requestorName are explicitly tagged, so the first universal SEQUENCE in
			// tbsRequest is the requestList.
			foreach (var node in TbsRequest.Nodes) {
				if (node.Tag == UniversalTags.SEQUENCE) {
					         requestlist  = node;
					break;
				}
			}
			if (requestlist != null) {
				foreach (var req in requestlist.Nodes) {
					yield return ParseRequest(req);
				}
			}
		}

		private IEnumerable<Extension> ValidateExtensions() {
			var          result = null as IEnumerable<Extension>;
			// The requestExtensions field is the constructed context tag [2]. Its first child is
			// the Extensions SEQUENCE.
			var              ex = TbsRequest.Nodes.Where( (BERNode e) => e.Tag == UniversalTags.CS2C).FirstOrDefault();
			if (ex != null) {
				         result = ex.Nodes[0].Nodes.Select(ParseExtension);
			}
			         result = result ?? new Extension[] { };
			return   result;
		}

		private Extension ParseExtension(BERNode node) {
		var         aresult = new Extension();
			   aresult.ID          = node.Nodes[0].GetObjectIdentifier();
		var            type = node.Nodes[1];
		// The critical flag is optional with a default of false, so when it is absent the content
		// sits at index 1 instead of 2.
		if ( type.Tag == UniversalTags.BOOLEAN) { 
			   aresult.Critical    = type.GetBooleanValue();
			   type                = node.Nodes[2];
		} 
			   aresult.Content     = type;
			   aresult.Node        = node;
		   return  aresult;
		}

		private Request ParseRequest(BERNode req) {
			var        aresult = new Request();
		var          certid  = req.Nodes[0];
			   aresult.HashAlgorithm = certid.Nodes[0].Nodes[0].GetObjectIdentifier().ToString();
			   aresult.IssuerNameHash = certid.Nodes[1].Value;
			   aresult.IssuerKeyHash  = certid.Nodes[2].Value;
			   // These are raw content bytes, and the serial is not read as an integer.
			   aresult.SerialNumber   = certid.Nodes[3].Value;

			   aresult.CertIDNode = certid;
			return aresult;
		}
	}
}
