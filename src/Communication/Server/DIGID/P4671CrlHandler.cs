using System;    // Exception
using System.Collections;    // Hashtable
using System.Collections.Generic;    // IEnumerable<E>
using System.IO;    // FileNotFoundException
using System.Linq;    // System.Linq.Enumerable
using System.Text;    // ASCIIEncoding
using System.Web;    // HttpContextBase

using Common;    // Log

using Serialization.BER;

using Communication.Server.DIGID.Abstract;
using Communication.Server.DIGID.Commands;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// This is a inquiry hander for auth-<D> domain revocations.
    /// </summary>
    public class P4671CrlHandler : CommonHandlerBase, Communication.Interfaces.IHttpHandler
    {
        /// <summary>
        /// Gets or sets the CA provider.
        /// </summary>
        /// <value>
        /// The certificate authority.
        /// </value>
        public IP4671CertificateAuthority Authority { get; set; }
        
        /// <summary>
        /// Reads and processes a Http request via the web server host.
        /// </summary>
        public void ProcessRequest(HttpContextBase context)
        {
	        // Any exception in the inner block, including the method check and a malformed name,
	        // becomes a 404. It is kept in fault so the log in finally can carry it.
	        string domain = null;
	        var request = context.Request;
	        var response = context.Response;
	        Exception fault = null;
	        byte[] crl = null;

	        try
	        {
		        try
		        {
			        if ("GET" != request.HttpMethod)
				        throw new NotSupportedException("E5035-13: CRL handler method " + request.HttpMethod + " unsupported.");
		        
			        // E5027-58: Maybe return a revcation from the local system.
	                domain = ExtractDomainName(request.Path);
	                
	    	        // E5027-54: Fetch the revocation list record from any source available.
	    	        // Also state the revocation signing callback delegate.
	    	        CertificateRevocationList rvlist;
	    	        
	        	    Func<byte[], byte[]> signer;
		    	    // rvlist and signer are used only when crl is still null after the switch. For
		    	    // "root" the stored list is written out exactly as fetched.
		    	    switch (domain)
			        {
				        case "root":
					        // E5048-02: Pull the root domain CRL from a specific source.
					        crl = this.Authority.GetCRL("root");
					        rvlist = null;
					        signer = null;
					        break;
				        case "dsca":
					        // E5027-55: Provide the <auth> CA CRL via the inside callbacks.
					        rvlist = Authority.CARevocations();
					        // The lambdas capture domain after it is fixed, so each one signs with
					        // the issuer the request path named. The hash passed here must agree
					        // with SignatureAlgorithm.
					        signer = tbs => Authority.CASign(this, tbs, HashAlgorithm);
					        break;
				        default:
					        // E5027-56: Provide a domain CRL revocation via an advisor.
					        rvlist = this.Authority.DomainRevocations(domain);
					        signer = tbs => Authority.DomainSign(this, domain, tbs, HashAlgorithm);
					        break;
			        }

			        // Maybe encode the CRL using the provided callback.
			        if (null == crl)
			        {
		                // E5048-03: Encode the response using the callback.
				        crl = EncodeAndSignCRL(domain, rvlist, signer);
			        }

			        // E5035-32: Write the response to the client.
			        response.StatusCode = 200;
			        response.ContentType = "application/pkix-crl";
			        response.OutputStream.Write(crl);
		        }
		        catch (Exception e)
		        {
			        fault = e;
			        context.Response.StatusCode = 404;
		        }
	        }
	        finally
	        {
		        bool found = 200 == context.Response.StatusCode;

		        if (ShowVerbose || !found)
		        {
			        string der = null;
			        if (null != crl)
			        {
	                    // The bytes are parsed back into a readable dump for the log only when a
	                    // list was produced. This includes a ready-made root list.
	                    der = BERNode.Parse(crl).ToPrettyString();
			        }

			        Log.
			        Create(found ? LogSeverity.Notice : LogSeverity.Error).
			        WithEventCode("DIGID.DSCA.CRL.Handler.Query."+response.StatusCode).
			        WithHeader("M5046-09: CRL inquiry " + request.Path.Quote() + " "+(found? "available":"NOT found")+":").
			        WithExceptionData(fault).
			        WithData(der).
			        Submit();
		        }
	        }
	    }

        /// <summary>
        /// Extracts a domain name from a URL path.
	    /// </summary>
	    /// <param name="path">path to be processed</param>
        /// <exception cref="FileNotFoundException">thrown when path is unacceptable</exception>
        /// <remarks>
        /// <para>The extraction takes the lowest level (the last portion
        /// between the slashes), and removes any .crl file extension suffix.</para>
        /// <para>The domain "root" is a reserved case for the authority's root.</para>
        /// <para>The domain "dsca" is a reserved case for the authority's CA.</para>
        /// </remarks>
        private string ExtractDomainName(string path)
        {
	        // Lowercasing comes before the suffix check, so "ROOT.CRL" becomes the reserved name
	        // "root".
	        var domain = PathBuilder.Parse(path).LastOrDefault();

	        // E5035-10: We require a domain specification.
	        if (string.IsNullOrEmpty(domain))
	        {
		        throw new FileNotFoundException(
			        "E5035-10: domain specification required.");
	        }

	        // Avoid up/down differences.
	        domain = domain.ToLower();

	        // Remove any .CRL extension (such as adding .crl to the URL.)
	        if (domain.EndsWith(".crl")) domain = domain.Substring(0, domain.Length - 4);

	        // E5035-12: Ensure the name is a valid host name.
	        if ("root" != domain && "dsca" != domain && !NameValidation.ValidateHostName(domain))
	        {
		        // A FileNotFoundException here ends as a 404 through the catch in ProcessRequest.
		        throw new FileNotFoundException(
			        "E5035-12: domain specification malformed.");
	        }

	        return domain;
        }


        // E5027-52: Explain our signature algorithm as SHA256-with-RSA.
        private const string SignatureAlgorithm = "1.2.840.113549.1.1.11";
		/// <summary>
		/// This is handed to both signer callbacks. Changing it without changing SignatureAlgorithm
		/// makes the declared algorithm and the actual one disagree.
		/// </summary>
		private static readonly System.Security.Cryptography.HashAlgorithmName HashAlgorithm = System.Security.Cryptography.HashAlgorithmName.SHA256;
		
        /// <summary>
        /// Encodes and signs the DER for CRL that we have.
        /// </summary>
        /// <param name="domainname"><c>string</c> domain of the credential's issuer</param>
        /// <param name="rvlist"><c>CertificateRevocationList</c> information to encode</param>
        /// <param name="signer">function to sign the TBSCertificate on behalf of the issuer.</param>
        /// <returns><array>byte</array> encoded and signed CRL.</returns>
        private byte[] EncodeAndSignCRL(string domainname, CertificateRevocationList rvlist, Func<byte[], byte[]> signer)
        {
            // thisUpdate falls back to now when unset, and nextUpdate is always one day later. The
            // leading integer 1 in the TBS sequence is the version field marking a v2 list, which
            // the extensions that follow require.
            var thisupdate = rvlist.ThisUpdate;
            thisupdate = default(DateTime) == thisupdate ? DateTime.UtcNow : thisupdate;
            var nextupdate = thisupdate.AddDays(1);

	        // E5048-10: Encode a serial number of 1.
	        var serial = BERNode.CreateSignedInteger(1);
	        
	        // E5027-53: Create a signature algorithm blob.
	        // E5027-52: Say the signature algorithm is SHA256-with-RSA.
	        // NOTE: This CRL is signed by the issuer.
	        var signalg = BERNode.CreateSequence(new BERNode[]
	        {
		        BERNode.CreateObjectIdentifier(SignatureAlgorithm),
		        new BERNode(UniversalTags.NULL)
	        });

	        // E5027-53: Encode the revocations for the distinguished name.
	        BERNode rvllist = BERNode.CreateSequence();
            // A null Revocations list still encodes an empty sequence, so the structure keeps its
            // place with no entries.
            if(null!=rvlist.Revocations)
            {
                rvllist = rvllist.WithNodes(rvlist.Revocations.Select(ConvertToNode));
            }

	        // E5035-34: Encode the Authority Key Identifier for this issuer's public key.
	        var aki = BERNode.CreateSequence(new BERNode[]
	        {
		        new BERNode(UniversalTags.CS0P, rvlist.IssuerKeyHash)
	        });
	        // The extension value is the DER of the AKI sequence wrapped in an OCTET STRING, which
	        // is how X.509 extensions carry their value.
	        var key = BERNode.CreateSequence(new BERNode[]
	        {
		        BERNode.CreateObjectIdentifier("2.5.29.35"), // ID_CE_AUTHORITYKEYIDENTIFIER
		        BERNode.CreateOctetString(aki.GetOuterBytes())
	        });
	
	        // PG-4989: Show the UTC since January 1st 2026.
		    DateTime BASE = new DateTime(2026, 01, 01);
            // The CRL number is the whole seconds from BASE to thisUpdate, rounded down. A
            // thisUpdate one day and 30.7 seconds after BASE gives 86430. Two lists issued within
            // the same second share a number.
            Int64 tval = (Int64)Math.Floor((thisupdate - BASE).TotalSeconds);
	        
	        // E5035-35: Encode the CRL number as seconds.
	        var text = BERNode.CreateSignedInteger(tval);
	        var seq = BERNode.CreateSequence(new BERNode[]
	        {
		        BERNode.CreateObjectIdentifier("2.5.29.20"), // ID_CE_CRLNUMBER
		        BERNode.CreateOctetString(text.GetOuterBytes())
	        });

            // The extensions are listed CRL number first, then the authority key identifier.
            var crlstuff = BERNode.CreateSequence(new BERNode[]
            {
	            seq,
                key
            });

            // E5048-05: Add the time message showing the issue time.
		    var tbsnodes = BERNode.CreateSequence(new[]
		    {
	    		serial,
	    		signalg,
	    		BERNode.Parse(rvlist.IssuerName),
	    		BERNode.CreateUTCTime(thisupdate),
	    		BERNode.CreateUTCTime(nextupdate),
	    		rvllist,
	    		new BERNode(UniversalTags.CS0C).WithNode(crlstuff)
		    });

		    // Create a bit string for the signature.
	        var signature = BERNode.CreateBitString(signer(tbsnodes.GetOuterBytes()));

	        // Transform the DER into bytes at last.
	        var signednodes = BERNode.CreateSequence(new[] {tbsnodes, signalg, signature});

	        // The signature covers exactly the DER of tbsnodes, so changing any node after signing
	        // invalidates it. The outer signalg must match the copy inside the TBS.
	        return signednodes.GetOuterBytes();
        }
        
        /// <summary>
        /// Each entry holds the serial number, cast to Int64, and the revocation time. An unset
        /// time becomes now, so every entry always carries a time.
        /// </summary>
        BERNode ConvertToNode(CertificateRevocation rv)
        {
            // Extract the revocation time, and if it is missing, take the current time. This yields a valid CRL.
            var time = rv.RevocationTime; time = default(DateTime) == time ? DateTime.UtcNow : time;

	        var node = BERNode.CreateSequence(new[]
	        {
		        BERNode.CreateSignedInteger((Int64)rv.SerialNumber),
		        BERNode.CreateGeneralizedTime(time)
	        });

            return node;
        }
	}
}
