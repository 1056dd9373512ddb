/*
 * Serves the certificate authority over HTTP: GET requests return the CA certificate, a domain
 * authority certificate, a domain XML manifest or a voucher code encrypted to a requester's
 * certificate, while POST requests either run the JSON host-verification exchange or submit a
 * BER-encoded certificate request with an access token. ProcessRequest picks the path from the
 * HTTP method, the kind query value and the content type, and turns any exception into a logged
 * warning plus a plain-text error body whose status is derived from the exception. All database
 * work goes through the Authority's connection, so Authority must be set before the first request.
 * Host verification first stores a new access token and verification code (verify-initiate), then
 * fetches that code back from the requester's service URL and lets a stored procedure decide the
 * disposition (verify-promote).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

using DORLERIA;
using DORLERIA.Manifest;
using DORLERIA.Validation;

using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Exceptions;

using Common;
using Common.Collections;
using Common.Data;

using Communication.Server.DIGID.CA;
using Communication.Server.DIGID.Commands;
using Communication.Server.DIGID.Exceptions;
using Communication.Server.DIGID.Diagnostics;

using Newtonsoft.Json;

using Security.P4989;
using Security.X500;

using Serialization.BER;

namespace Communication.Server.DIGID
{
    /// <summary>The P-4671 Certificate Authority HTTPS service handler.</summary>
    /// <remarks>
    /// <para>Handles HTTPS POST requests from clients to obtain key certificates 
    /// and any other certificates necessary for P-4661 communication, as well as 
    /// P-3354 manifests.  This instance takes a P-4671ServiceCertificateAuthority 
    /// instance that it uses to verify access tokens and then perform the directed 
    /// task.</para>
    /// <para>This instance supports obtaining the certificate for the CA, which is 
    /// an HTTPS GET request, as well as for obtaining a 3354 manifest for a given 
    /// domain, which is also an HTTPS GET request.  These requests do not require 
    /// an access token.</para>
    /// <para>This instance handles certificate requests which are encoded using CMC 
    /// (which is described in Certificate Management over CMS (CMC) Section 6.4.2.2 
    /// "Authenticated Blobs"), which can be wrapped in CMS, but they are not 
    /// required to be.</para>
    /// <para class="alert">As an alternative implementation, this could use the
    /// native .NET type System.Security.Crytpography.Pkcs.SignedCms, but that 
    /// type cannot work using the CMS v3 SignerInfo styple, which permits 
    /// capture of attributes other than the signing time.  It may be possible 
    /// to allocate a new instance, load the message, and attach the cerificate 
    /// to update the signers Info style, however.</para>
    /// <para class="note">It is not clear that any of the attributes included 
    /// in the browser request are useful at all.  So far all we use is the content 
    /// and the certificate.</para>
    /// </remarks>
    public class P4671CaHandler : Communication.Server.DIGID.Abstract.CommonHandlerBase, Communication.Interfaces.IHttpHandler
    {
        /// <summary>The content-type to be supplied to identify host verification requests.</summary>
        public const string HostVerificationContentType = "application/vnd.altatro.hvp";

        /// <summary>The content-type to be supplied to identify voucher-code requests.</summary>
        public const string PromotionVoucherCodeContentType = "application/vnd.altatro.p4997vc";

        /// <summary>The CA authority for which requests will be processed.</summary>
        public P4671CertificateAuthority Authority { get; set; }

        /// <summary>
        /// True when either the CA-wide verbose flag or this handler's own class trace is on; it is
        /// re-read on every use.
        /// </summary>
        private bool Verbose
            => ClassTrace.IsTraceEnabled(typeof(CertificateAuthorityVerboseTraceFlag))
                || ClassTrace.IsTraceEnabled(typeof(P4671CaHandler));

        public override string ToString ()
            => GetType().Name;

        /// <summary>Check the validity of the specified argument.</summary>
        private void CheckArgument(bool condition, string message = null)
        {
            // A null message falls back to the generic E4995-11 text, so call sites can check a
            // condition without naming it.
            if (!condition)
                throw new ArgumentException(message ?? "E4995-11: DIGID CA argument check error.");
        }

        /// <summary>Requests processing from the connected agent.</summary>
        /// <param name="context">The concrete HTTP context being managed.</param>
        /// <remarks>On entry, the Authority property must include a valid authority, 
        /// which is used for all further communication.  This method will defer to the 
        /// appropriate method based on the method and accsstoken properties.</remarks>
        public void ProcessRequest(HttpContextBase context)
        {
            // Receives the pruned exception, which is used only to choose the status code.
            Exception httpexception = null;

            var q = context.Request;
            var r = context.Response;

            try
            {
                // Obtain all arguments which are optional for manifest/CA/voucher-code queries.

                var accesstoken = ExtractAccessToken(q);
                // Both values are extracted for every request, although only the POST certificate
                // path uses the access token.
                var contenttype = ExtractContentType(q);

                // Because this service multiplexes to manifest/CA/voucher-code/certificate-request, 
                // we need to differentiate here (while simultaneously guarding against unexpected 
                // content types), and then dispatch on method + request type from there.

                switch (q.HttpMethod)
                {
                    // Return the CA certificate, a domain authority certificate, a domain manifest, 
                    // or a voucher-code, depending on the requested kind.  These do not require tokens.

                    case "GET":
                        // A missing kind is treated as certificate, and an unknown kind throws
                        // inside ValidateManifestKind, before any case here runs.
                        switch (ValidateManifestKind(q.QueryString["kind"]))
                        {
                            case "certificate":

                                //  presence of domain implies authority certificate request 
                                //  absence of domain implies the CA certificate

                                var domain = q.QueryString["domain"];

                                // For example, ?domain=example.org returns the authority
                                // certificate for example.org, while a request with no domain
                                // value returns the root CA certificate.
                                if (null != domain)
                                    ProcessGetDomainAuthority(domain, r);
                                else
                                    ProcessGetRootAuthority(r);

                                break;

                            case "manifest":
                                ProcessGetManifest(q.QueryString["domain"], r);
                                break;

                            case "voucher-code":
                                ProcessGetVoucherCode(q, r);
                                break;

                            default:
                                throw new NotSupportedException("E4996-13: manifest kind not supported.");
                        }
                        break;

                    case "POST":

                        // Only an exact match on the host-verification content type is treated
                        // specially; any other content type, including none, is treated as a
                        // certificate request.
                        switch (contenttype)
                        {
                            // Host-Verification: is a POST, with a specific request type.

                            case HostVerificationContentType:
                                ProcessHostVerificationRequest(q, r);
                                break;

                            // Certificate/access-token: is any other POST, with a CMS type.

                            default:
                                ProcessCertificateRequest(q, r, accesstoken);
                                break;
                        }

                        break;

                    default:
                        throw new NotSupportedException($"E4671-13: DIGID CA method {q.HttpMethod} was not supported.");
                }
            }
            catch (Exception xx)
            {
                // Pruning the exception before choosing the status keeps the code tied to the
                // significant inner failure rather than to a wrapper.
                httpexception = xx.PruneToSignificant();

                Log.CreateWarning()
                    .WithHeader($"E4673-04: DIGID CA method {q.HttpMethod} unsuccessful: {xx.Message}")
                    .WithExceptionData(xx)
                .Submit();

                // Any handler failure still produces a response: the status comes from the
                // exception and the body is plain text.
                r.StatusCode = GetStatusCodeFromException(httpexception);
                r.ContentType = "text/plain";
                // The body uses the summary of the unpruned exception, whereas the status code
                // uses the pruned one.
                r.Write("E4673-04: DIGID CA request processing unsuccessful:\n" + xx.ToSummaryString());
            }
        }
        
        /// <summary>
        /// Reads the whole request body into memory, decodes it as UTF-8, traces the raw JSON, then
        /// lets Json.NET map it onto HostVerificationRequest; malformed JSON throws from
        /// DeserializeObject.
        /// </summary>
        private HostVerificationRequest DecodeHvRequest (Stream sin)
        {
            var json = default(string);
            var objw = default(HostVerificationRequest);

            using (var ms = new MemoryStream())
            {
                sin.CopyTo(ms);
                json = Encoding.UTF8.GetString(ms.ToArray());

                Trace(true, "M4989-12: HOSTV server ---->", json);
                objw = JsonConvert.DeserializeObject<HostVerificationRequest>(json);
            } 
            
            return objw;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void EncodeHvResponse (Stream sout, HostVerificationResponse arg)
        {
            // The JSON is buffered in memory first. Flush is needed so the writer's buffered
            // characters reach the memory stream, and rewinding to position 0 is needed so CopyTo
            // sends the content rather than nothing. Because the writer uses Encoding.UTF8, the
            // copied bytes begin with the UTF-8 byte-order mark.
            using (var ms = new MemoryStream())
            {
                using (var sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    var json = JsonConvert.SerializeObject(arg);

                    Trace(true, "M4989-14: HOSTV server <----", json);
                    sw.Write(json);
                    sw.Flush();

                    ms.Position = 0;
                    ms.CopyTo(sout);
                }
            } 
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void ProcessHostVerificationRequest (HttpRequestBase q, HttpResponseBase r)
        {
            // Failures are pruned and rethrown with their stack preserved, so ProcessRequest logs
            // them and sets the status.
            try
            {
                var request = DecodeHvRequest(q.InputStream);
                var hvcontext = new HvContext(request);
                var response = default(HostVerificationResponse);

                // The JSON action selects the step: verify-initiate must come first to record the
                // code, and verify-promote later checks it; a missing action is an argument error,
                // and any other action is reported as not supported.
                switch (request.Action)
                {
                    case null:
                        throw new ArgumentException("E4989-13: host verification action required.");

                    case "verify-initiate":
                        response = HvInitiate(hvcontext);
                        break;

                    case "verify-promote":
                        response = HvPromote(hvcontext);
                        break;

                    default:
                        throw new NotSupportedException($"E4989-06: host verification action {request.Action.Quote()} was not supported.");
                }

                // The response uses the same vendor content type that selected this path on the
                // way in.
                r.ContentType = HostVerificationContentType;
                EncodeHvResponse(r.OutputStream, response);
            }
            catch (Exception xx)
            {
                xx = xx.PruneToSignificant();
                throw xx.PreserveStackTrace();
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private HostVerificationResponse HvInitiate (HvContext hvcontext)
        {
            // Records a new host-verification attempt and returns the generated token and code to
            // the client.
            var response = new HostVerificationResponse();
            var ts = UniqueTimeSource.GetUniqueTime();

            using (var db = OpenDatabase())
            {
                // The access token row is written first because the ID it returns is passed as
                // TokenID to the verification row, so these two procedures cannot be swapped.
                db.PrepareProcedure("DIGID_P_WriteAccessToken");
                // Reading NameRequested and SessionKey triggers the lazy URL and nonce checks
                // while parameters are being bound, so a bad service URL or nonce throws before
                // anything is written.
                db.AddParameter("AccessToken", hvcontext.AccessToken);
                db.AddParameter("NameGranted", hvcontext.NameRequested);
                db.AddParameter("ServiceName", "ca");
                db.AddParameter("Timestamp", ts);
                db.AddParameter("SessionKey", hvcontext.SessionKey);
                db.AddParameter("TokenState", 4989);
                db.AddParameter("TTL", 360);

                // The cast assumes the procedure returns the new token ID as an int scalar.
                var tokenid = (int)db.Command.ExecuteScalar();

                db.PrepareProcedure("DIGID_P_HostVerificationWrite");
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("NameRequested", hvcontext.NameRequested);
                db.AddParameter("ClientNonce", hvcontext.ClientNonce);
                db.AddParameter("ServiceURL", hvcontext.ServiceURL?.ToString());
                db.AddParameter("VerificationCode", hvcontext.VerificationCode);
                db.AddParameter("TokenID", tokenid);
                db.Command.ExecuteNonQuery();

                // The HvContext values are cached by Lazy, so the token and verification code
                // returned here are the same ones just stored.
                response.AccessToken = hvcontext.AccessToken;
                response.VerificationCode = hvcontext.VerificationCode;
                response.NameRequested = hvcontext.NameRequested;
                response.ClientNonce = hvcontext.Request.ClientNonce;
                // The file name must match agent.FileName in HvPromote, because that is where the
                // code is read back from the requester's service.
                response.VerificationFileName = "X4989-19.txt";
            }

            return response;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private HostVerificationResponse HvPromote (HvContext hvcontext)
        {
            // Fetches the verification code from the requester's service URL and asks the database
            // whether it matches the recorded attempt.
            var request = hvcontext.Request;
            // Stays 0 unless the check procedure runs, so any failure inside the try reports
            // disposition 0.
            var disposition = 0;
            // Reading NameRequested and ClientNonce here runs the URL and nonce checks outside the
            // try, so those failures are rethrown to the caller instead of being returned as a
            // disposition.
            var response = new HostVerificationResponse
            {
                NameRequested = hvcontext.NameRequested,
                ClientNonce = hvcontext.ClientNonce
            };
            var ts = UniqueTimeSource.GetUniqueTime();

            try
            {
                var agent = new P4989HostVerificationAgent();

                // The URL is parsed again from the raw request text; a parse failure here is
                // caught below and returned in the response.
                agent.ServiceURL = new Uri(request.ServiceURL);
                agent.FileName = "X4989-19.txt";

                Trace(Verbose, $"M4989-21: host {hvcontext.NameRequested.Quote()} request verification code from {hvcontext.ServiceURL} ...");

                // Blocks until the fetch completes; a failed task surfaces wrapped in an
                // AggregateException, which the catch prunes before it is reported.
                var verificationcode = agent.ReadVerificationCode().Result;

                Trace(Verbose, $"M4989-22: host {hvcontext.NameRequested.Quote()} check verification ... ");

                using (var db = OpenDatabase())
                {
                    db.PrepareProcedure("DIGID_P_HostVerificationCheck");
                    db.AddDateTimeParameter("Timestamp", ts);
                    db.AddParameter("NameRequested", hvcontext.NameRequested);
                    db.AddParameter("ClientNonce", hvcontext.ClientNonce);
                    db.AddParameter("VerificationCode", verificationcode);

                    // The trace wording treats 1 as successful and any other value as denied; the
                    // value goes back to the client unchanged.
                    disposition = (int)db.Command.ExecuteScalar();

                    Trace(Verbose, 1 == disposition ? LogSeverity.Information : LogSeverity.Warning,
                        $"M4989-23: host {hvcontext.NameRequested.Quote()} verification disposition {(1 == disposition ? "successful" : "denied")}.",
                        db.ToDebugString());
                }
            }
            catch (Exception xx)
            {
                // The failure is logged and returned in ErrorMessage with disposition 0, so the
                // HTTP exchange itself still succeeds.
                xx = xx.PruneToSignificant();

                Warning($"W4989-26: host {hvcontext.NameRequested.Quote()} verification failed: {xx.Message}", xx);
                response.ErrorMessage = xx.ToSummaryString();
            }

            response.Disposition = disposition;

            return response;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void ProcessGetVoucherCode (HttpRequestBase q, HttpResponseBase r)
        {
            // Returns the voucher code for a user and repository, encrypted so that only the
            // holder of the private key for the stored requester certificate can read it.
            var certificate = default(byte[]);
            var vouchercode = default(string);

            try
            {
                var username = q.QueryString["domain"];

                // The domain query value is taken as a user name; both that name and the domain
                // name derived from it are sent to the inquiry.
                if (!DomainConverter.TryGetDomainName(username, out var domainname))
                    throw new ArgumentException("E4996-14: unsupported username format.");

                var certhash = HexEncoding.GetBytes(q.QueryString["certhash"]);
                var repository = q.QueryString["repo"];
                var encoded = default(byte[]);

                using (var db = OpenDatabase())
                {
                    db.PrepareProcedure("DIGID_P_VoucherPromotionInquiry");
                    db.AddParameter("UserName", username);
                    db.AddParameter("DomainName", domainname);
                    db.AddParameter("CertHash", certhash);
                    db.AddParameter("Repository", repository);

                    Trace(true, $"M4997-03: DIGID procedure [{db.Command.CommandText}]:", db.ToDebugString());

                    using (var dr = db.Command.ExecuteReader())
                    {
                        // Every result set is read, because the procedure may return the
                        // certificate and the voucher code in separate sets.
                        do
                        {
                            while (dr.Read())
                            {
                                // Rows are tagged by their first column: 1 carries the certificate
                                // bytes and 2 carries the voucher code, while other tags are
                                // ignored. A later row overwrites an earlier one, except that a
                                // null code keeps the previous value.
                                switch (dr.ReadInt32(0))
                                {
                                    case 1:
                                        certificate = dr.ReadBinary(1);
                                        break;

                                    case 2:
                                        vouchercode = dr.ReadString(1, true) ?? vouchercode;
                                        break;
                                }
                            }
                        }
                        while (dr.NextResult());
                    }
                }

                // Both checks run before throwing, so the log lists every missing piece at once,
                // while the client sees only the E4996-17 message.
                var problems = new List<string>();

                if (null == certificate)
                    problems.Add($"E4997-05: requestor certificate ({certhash?.ToHex(0, int.MaxValue)}) was not found.");

                if (null == vouchercode)
                    problems.Add($"E4997-06: no voucher-code was found for {repository.Quote()} user {username.Quote()}.");

                if (problems.Any())
                {
                    Log.CreateWarning()
                        .WithHeader("E4996-17: promotion voucher unavailable:")
                        .WithData(problems.ToSeparatorList("\n"))
                    .Submit();

                    throw new ArgumentException("E4996-17: promotion voucher unavailable.");
                }

                // The voucher code is UTF-8 encoded as the CMS content.
                var content = new ContentInfo(vouchercode.ToUTF8());

                using (var cert = new X509Certificate2(certificate))
                {
                    // The recipient is identified by issuer and serial number, and Encrypt uses
                    // the certificate's public key.
                    var recipient = new CmsRecipient(SubjectIdentifierType.IssuerAndSerialNumber, cert);
                    var envelope = new EnvelopedCms(content);

                    envelope.Encrypt(recipient);
                    encoded = envelope.Encode();
                }

                r.ContentType = PromotionVoucherCodeContentType;
                r.OutputStream.Write(encoded);
            }
            catch (Exception xx)
            {
                xx = xx.PruneToSignificant();
                // Every failure, including the missing-voucher case, reaches the caller as an
                // ApplicationException wrapping the pruned cause.
                throw new ApplicationException("E4997-04: promotion voucher-code request failed.", xx);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void ProcessGetManifest (string domain, HttpResponseBase r)
        {
            // When the value passes the e-mail name check, it is replaced by the domain name that
            // DomainConverter extracts from it.
            if (NameValidation.ValidateEmailName(domain))
                DomainConverter.TryGetDomainName(domain, out domain);

            Authority.GetAuthorityCertificate(domain, true, false);

            var manifest = XmlManifestFactory.Create(ManifestKind.DomainManifest);

            // The manifest starts empty and is filled only from the rows that the domain query
            // returns.
            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_DomainManifest");
                db.AddParameter("DomainName", domain);

                using (var dr = db.Command.ExecuteReader())
                {
                    do
                    {
                        while (dr.Read())
                        {
                            // Only rows tagged 1 fill the manifest, and across all result sets a
                            // later row overwrites the name properties; with no tagged rows, the
                            // saved manifest carries no domain properties.
                            if (1 == dr.ReadInt32(0))
                            {
                                manifest.SetPropertyText("DomainName", dr.ReadString(1), false);
                                manifest.SetPropertyText("OrganizationName", dr.ReadString(2, true), false);

                                // Column 3 is an optional repository URI list, parsed and added
                                // only when present.
                                var repositories = dr.ReadString(3, true);

                                if (null != repositories)
                                    manifest.AddRepositories(RepositoryUriValidator.ParseRepositoryURILists(new[] { repositories }));
                            }
                        }
                    }
                    while (dr.NextResult());
                }
            }

            // The content type is set before Save writes the XML straight into the response
            // stream.
            r.ContentType = "application/xml";
            ((IPublicationManifest)manifest).Save(r.OutputStream);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void ProcessGetRootAuthority (HttpResponseBase r)
        {
            // The file name comes from the issuer's first CN in the certificate the authority
            // exports, so an issuer CN of Example Root gives Example Root.cer.
            var certdata = Authority.CAExportCertificate();
            var certificate = new X509Certificate2(certdata);
            var issuer = new DistinguishedName(certificate.IssuerName.RawData);
            var filename = issuer.GetFirstOccurenceOf("CN") + ".cer";

            WriteResponseBinaryFile(r, certdata, filename);
        }

        private void ProcessGetDomainAuthority (string domain, HttpResponseBase r)
        {
            // The domain is passed straight to the authority, and the file name is the domain
            // followed by .cer.
            var certdata = Authority.GetAuthorityCertificate(domain, true, false);

            WriteResponseBinaryFile(r, certdata, domain + ".cer");
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void ProcessCertificateRequest (HttpRequestBase q, HttpResponseBase r, string accesstoken)
        {
            // The whole body is buffered because the BER parser works on a complete byte array.
            using (var ms = new MemoryStream())
            {
                q.InputStream.CopyTo(ms);

                var request = ms.ToArray();
                var response = ProcessCertificateRequest(request, accesstoken);

                r.ContentType = "application/octet-stream";
                r.OutputStream.Write(response, 0, response.Length);
            }
        }

        /// <summary>
        /// Parses the BER request, derives the key usages from the form of the requested name,
        /// validates the result and asks the authority to issue; the encoded result is returned as
        /// the response body.
        /// </summary>
        private byte[] ProcessCertificateRequest (byte[] argument, string accesstoken)
        {
            var result = default(byte[]);
            var usages = new List<string>();
            var dnsnames = default(string[]);
            var failure = default(Exception);

            try
            {
                try
                {
                    var node = BERNode.Parse(argument);
                    var parameters = ParseRequest(node);

                    parameters.AccessToken = accesstoken;
                    // The host-name test takes precedence, so a name that passes it is never
                    // treated as an e-mail name.
                    parameters.IsRepository = NameValidation.ValidateHostName(parameters.RequestedName);

                    // For example, a CN of repo.example.org gives usages server and client, with
                    // repo.example.org as the only DNS name.
                    if (parameters.IsRepository)
                    {
                        usages.Add("server");
                        usages.Add("client");
                        dnsnames = new[] { parameters.RequestedName };
                    }
                    else if (NameValidation.ValidateEmailName(parameters.RequestedName))
                    {
                        usages.Add("client");
                        usages.Add("email");
                    }

                    // A name that is neither a host nor an e-mail name keeps an empty usage list
                    // and null DNS names, and issuance is left to the authority.
                    parameters.DnsNames = dnsnames;
                    parameters.EnhancedKeyUsage = usages.ToArray();

                    Trace(Verbose, "M4673-05: DIGID CA incoming certificate request:", ObjectDebugFormatter.ToDebugString(parameters), node.ToPrettyString());

                    parameters = ValidateRequest(parameters);
                    result = Authority.CertificateRequest(parameters);
                }
                catch (Exception xx)
                {
                    failure = xx.PruneToSignificant();

                    // Access token failures are rethrown unchanged, so they keep their own type
                    // when the status code is chosen.
                    if (failure is AccessTokenException)
                        throw;

                    // Other failures are wrapped with the original, unpruned exception as the
                    // inner exception.
                    throw new CertificateRequestException("U4671-01: DIGID CA request rejected.", xx);
                }
            }
            finally
            {
                // Failures are always logged as warnings, while successes are logged at debug only
                // when verbose tracing is on.
                if (null != failure || Verbose)
                {
                    Log.Create(null == failure ? LogSeverity.Debug : LogSeverity.Warning)
                        .WithHeader("W4701-05: DIGID certificate request " + (null == failure ? "successful." : "failed:"))
                        .WithExceptionData(failure)
                    .Submit();
                }
            }

            return result;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private CertificateRequestParameters ParseRequest (BERNode root)
        {
            // Repository locations and service names are gathered from every matching extension
            // into these collections.
            var services = new OrderedSet<string>();
            var repositories = new OrderedSet<string>();

            // The request info node is read by position: child 1 is the subject name, child 2 the
            // public key, and an optional child 3 the attributes.
            var info = root.Nodes[0];
            var subject = new DistinguishedName(info.Nodes[1]);
            var publickey = info.Nodes[2];

            if (3 < info.Nodes.Count)
            {
                foreach (var attribute in info.Nodes[3].Nodes)
                {
                    var attributetype = attribute.Nodes[0];

                    // Only attributes of this type are searched for extensions; all others are
                    // skipped.
                    if (attributetype.GetObjectIdentifier().ToString() == "1.2.840.113549.1.9.14")
                    {
                        var extensions = attribute.Nodes[1];

                        // The extension sets are flattened, and only entries with at least two
                        // children are kept, so Nodes[1] exists below.
                        foreach (var extension in extensions.Nodes.SelectMany(e => e.Nodes).Where(n => 2 <= n.Nodes.Count))
                        {
                            var extensiontype = extension.Nodes[0];

                            switch (extensiontype.GetObjectIdentifier().ToString())
                            {
                                case "1.3.6.1.3.64584.4994.2":
                                    // The extension value is itself BER, holding a list of UTF-8
                                    // strings.
                                    repositories.AddRange(ExtractStringList(extension.Nodes[1].Value));
                                    break;

                                case "1.3.6.1.3.64584.4994.3":
                                    services.AddRange(ExtractStringList(extension.Nodes[1].Value));
                                    break;
                            }
                        }
                    }
                }
            }

            // The public key keeps its outer encoding (tag and length included), and the requested
            // name is the subject's first CN.
            return new CertificateRequestParameters
            {
                PublicKey = publickey.GetOuterBytes(),
                RequestedName = subject.GetFirstOccurenceOf("CN"),
                RepositoryLocations = repositories.ToArray(),
                ServiceNames = services.ToArray()
            };
        }

        /// <summary>
        /// Applies the repository rules, normalizes every location in place and throws all
        /// collected problems together.
        /// </summary>
        private CertificateRequestParameters ValidateRequest (CertificateRequestParameters argument)
        {
            var problems = new List<object>();
            var locations = argument.RepositoryLocations;

            // ParseRequest always sets both arrays, so these checks catch parameters built
            // elsewhere.
            CheckArgument(argument.ServiceNames != null);
            CheckArgument(argument.RepositoryLocations != null);

            if (argument.IsRepository)
            {
                var location = locations.FirstOrDefault();

                if (null == location)
                    problems.Add("E4995-06: repository service URL must be specified.");
                else if (!Uri.TryCreate(location, UriKind.Absolute, out var serviceurl))
                    problems.Add("E4995-07: repository service URL malformed.");
                else if (serviceurl.Host != argument.RequestedName)
                    problems.Add("E4995-08: repository service URL hostname mismatch.");
            }

            // Normalized values replace the entries in the argument's own array; each failure is
            // collected, so later locations are still checked.
            for (var i = 0; i < locations.Length; i++)
            {
                try
                {
                    locations[i] = RepositoryUriValidator.NormalizeRepositoryURI(locations[i]);
                }
                catch (Exception xx)
                {
                    problems.Add(xx);
                }
            }

            if (problems.Any())
            {
                var exceptions = problems
                    .Select(p => p is string message ? new CertificateRequestException(message, default(Exception)) : p)
                    .OfType<Exception>();

                // A single problem is thrown by itself; two or more are thrown together as an
                // AggregateException.
                throw 1 == exceptions.Count() ? exceptions.First() : new AggregateException(exceptions);
            }

            return argument;
        }

        /// <summary>
        /// ToArray forces the parse here, so malformed extension content fails inside ParseRequest.
        /// </summary>
        private IEnumerable<string> ExtractStringList (byte[] argument)
            => BERNode.Parse(argument).Nodes.Select(e => e.GetUTF8String()).ToArray();

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void WriteResponseBinaryFile (HttpResponseBase r, byte[] certdata, string filename)
        {
            r.ContentType = "application/octet-stream";
            // The attachment disposition makes browsers save the certificate under the given name.
            r.Headers.Add("Content-Disposition", "attachment; filename=" + filename);
            r.OutputStream.Write(certdata, 0, certdata.Length);
        }

        /// <summary>
        /// Every procedure in this handler runs on the authority's database, so Authority must be
        /// set before any request.
        /// </summary>
        private DbCommandContext OpenDatabase ()
            => Authority.OpenDatabase();

        private string ValidateManifestKind (string argument)
        {
            // Returns the accepted kind unchanged, maps a missing kind to certificate and rejects
            // anything else.
            switch (argument)
            {
                case null:
                    return "certificate";

                case "manifest":
                case "certificate":
                case "voucher-code":
                    return argument;

                default:
                    throw new NotSupportedException($"E4996-12: DIGID CA manifest kind {argument.Quote()} was not supported.");
            }
        }
        
        ////////////////////////////////////////////////////////////////////////////////////////////

        /// <summary>Consolidate host verification request parameters.</summary>
        /// <remarks>
        /// <para>This will consolidate the common host-verification request parameters 
        /// into a single location.  Because JSON files do not need to consolidate to 
        /// a single schema, it's easier to just extract the parameters into a 
        /// common location.</para>
        /// <para>Take note of the current client nonce, and retain in the database the 
        /// shared secret that is established with host verification.  The client nonce 
        /// is used for two purposes: validation of the challenge-response protocol, and 
        /// for encryption/decryption.</para>
        /// </remarks>
        private class HvContext
        {
            /// <summary>
            /// Each value is produced once per context on first access, so repeated reads return
            /// the same token, code, URL and nonce.
            /// </summary>
            private readonly Lazy<Uri> _serviceurl;
            private readonly Lazy<string> _clientnonce;
            private readonly Lazy<string> _accesstoken;
            private readonly Lazy<string> _verificationcode;

            public string AccessToken => _accesstoken.Value;
            public string ClientNonce => _clientnonce.Value;
            /// <summary>
            /// Derived from the service URL's host; reading it runs the URL check.
            /// </summary>
            public string NameRequested => ServiceURL?.DnsSafeHost;
            public HostVerificationRequest Request { get; }
            public Uri ServiceURL => _serviceurl.Value;
            /// <summary>
            /// Not cached: the nonce's bytes are decoded afresh on each read, and reading it runs
            /// the nonce check.
            /// </summary>
            public byte[] SessionKey => HexEncoding.GetBytes(ClientNonce);
            public string VerificationCode => _verificationcode.Value;

            /// <summary>
            /// Nothing is validated or generated at construction; failures appear on the first read
            /// of the matching property.
            /// </summary>
            public HvContext (HostVerificationRequest request)
            {
                Request = request;

                _serviceurl = new Lazy<Uri>(ValidateServiceURL);
                _clientnonce = new Lazy<string>(ValidateClientNonce);
                _accesstoken = new Lazy<string>(ValidateAccessToken);

                _verificationcode = new Lazy<string>(CreateVerificationCode);
            }

            /// <summary>
            /// Fills the given number of bytes from the cryptographic random generator and renders
            /// them through ToHex: 16 bytes for the access token and 32 for the verification code.
            /// </summary>
            private string CreateRandomString (int numbytes)
            {
                var randombytes = new byte[numbytes];

                System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(randombytes);

                var token = randombytes.ToHex(0, int.MaxValue);

                return token;
            }
            
            /// <summary>
            /// Accepts only an absolute URI; anything else fails with E4989-08.
            /// </summary>
            private Uri ValidateServiceURL ()
            {
                if (!Uri.TryCreate(Request.ServiceURL, UriKind.Absolute, out var result))
                    throw new ArgumentException("E4989-08: service URL was not accepted.");

                return result;
            }

            // Here take a moment and produce a random token as an access-token for host 
            // verification processing.  NOTE THAT THIS IS A POTENTIALLY UNSAFE ACCESS TOKEN THAT 
            // HAS ("CA" SCOPE AND) "CERTIFICATE-ISSUE" RIGHTS ASSOCIATED WITH IT.
            //       This doesn't necessarily pose a security vulnerability, because the 
            //    certificate authority can simply choose to deny issuance based on the 
            //    policies that it contains related to any certificate requests (certificate 
            //    requests that specify a domain-controller service, for instance, are always 
            //    denied by default for specific names).  So:
            //         Trusted authorities (given our current certificate request processing 
            //       scheme) won't ever issue service-controller certificates.

            private string ValidateAccessToken () => CreateRandomString(16);

            /// <summary>
            /// A nonce that does not match the pattern fails with E4989-11 when ClientNonce or
            /// SessionKey is first read.
            /// </summary>
            private string ValidateClientNonce ()
            {
                var clientnonce = Request.ClientNonce;
                var regex = new Regex("[0-9a-fA-f]{32,}");

                if (!regex.IsMatch(clientnonce))
                    throw new ArgumentException("E4989-11: client nonce malformed.");

                return clientnonce;
            }

            /// <summary>
            /// Generated once per context, then stored by HvInitiate and returned to the client in
            /// the same request.
            /// </summary>
            private string CreateVerificationCode () => CreateRandomString(32);
        }
    }
}
