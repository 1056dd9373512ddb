/*
 * Adapts a remote CUBE repository, reached through the base class's Client, to the repository,
 * publication, subscription and retention interfaces. Stream reads go through the repository
 * manager's local stream cache: a key missing locally is fetched, installed, and then read back
 * from the cache. Publication writes validate the anchors, convert the parameters, sign and attach
 * once per anchor in parallel, and flatten the server's per-anchor results into bindings. Status
 * inquiries and owner checks report reachability to the communication monitor, and a log entry is
 * written only when the monitor reports a state transition. The synchronous members block on their
 * asynchronous counterparts.
 */
namespace DORLERIA.Drivers.CUBE
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Collections.Generic;
    using Common;
    using global::Security.Context;
    using DORLERIA.Publications;
    using DORLERIA.Publications.Data;
    using DORLERIA.Repositories.Data;
    using DORLERIA.Repositories;
    using DORLERIA.Drivers.CUBE.Abstract;
    using DORLERIA.Drivers.CUBE.Data;
    using DORLERIA.Security.Data;
    using DORLERIA.Diagnostics;
    using DORLERIA.Exceptions;
    using DRATAVEL.Security;
    using DORLERIA.Converters;
    using Communication.Monitoring;
    using DORLERIA.Security;
    using DRATAVEL;
    using DRATAVEL.Data;

    public class CubeRepositoryDriver
        :
        CubeDriverBase
    ,
        IStreamRepository
    ,
        DORLERIA.Repositories.IRepositoryConnectivity
    ,
        DORLERIA.Repositories.IStreamRepositoryAsync
    ,
        DORLERIA.Repositories.IRepositoryStatusInquiry
    ,
        DORLERIA.Security.ISubscriptionService
    ,
        DORLERIA.Publications.IPublicationService
    ,
        DORLERIA.Repositories.IRetentionControl
    {
        /// <summary>
        /// Set the first time ValidateSignature runs without a certificate resolver, so the
        /// resolver-missing warning is logged only once per driver instance.
        /// </summary>
        private bool _wasresolvermissing;

        /// <summary>
        /// Shared local cache from the repository manager singleton; GET installs fetched streams
        /// here and always serves the caller from it.
        /// </summary>
        protected DORLERIA.Streams.Abstract.ILocalStreamRepository LSR => DORLERIA.Repositories.RepositoryManager.Instance.LocalStreamCache;

        /// <summary>
        /// Construct a repository driver based on the given parameters. This is called from the repository manager
        /// to instantiate a repository of the corresponding protocol.
        /// </summary>
        /// <param name="parameters"></param>
        public CubeRepositoryDriver(RepositoryDriverParameters parameters)
            : base(parameters)
        //-> CubeDriverBase
        {
            // A null Security context is logged as "anonymous"; otherwise the context is shown in
            // brackets.
            Trace(Verbose, $"M4367-12: DORLERIA driver [{this}] (" + Location.Quote() + ", " + (Security == null ? "anonymous" : "[" + Security + "]") + ")", Log.GetStackTrace());
        }
        /// <summary>
        /// Per-stream I/O tracing; when it is off, GET still logs failures if ShowWarnings is set.
        /// </summary>
        private bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DORLERIARepositoryIODriverTraceFlag));

        /// <summary>
        /// Report repository reachability to the central CommunicationMonitor (once per state
        /// transition).  Call with error == null to mark recovery, or with an exception to mark
        /// disconnection.  Returns true if the state changed (caller should log only then).
        /// </summary>
        bool ReportNetworkStatus(Exception? error = null)
        {
            var code = error == null
                ? CommunicationMonitorEventCode.RepositoryRecovered
                : CommunicationMonitorEventCode.RepositoryDisconnected;
            return CommunicationMonitor.Report(code, "cube", Location, Security?.UserName, error);
        }

        /// <summary>
        /// Rejects a null or empty anchor list and any null anchor before any request is sent, e.g.
        /// two anchors where the second is null throw; otherwise returns the anchors as an array,
        /// one attach per entry.
        /// </summary>
        private byte[][] ValidateAnchors(List<byte[]> anchors)
        {
            if (anchors is null || anchors.Count == 0 || anchors.Any(e => e is null))
            {
                throw new ArgumentException("E4384-04: publication anchors required.");
            }

            return anchors.ToArray();
        }

        /// <summary>
        /// Lets callers obtain the underlying CUBE client by asking for ICUBE4365Client; every
        /// other service type is resolved by the base driver.
        /// </summary>
        public override object? GetService(Type stype)
        {
            if (stype == typeof(ICUBE4365Client))
                    return Client;

            return base.GetService(stype);
        }

        /// <summary>
        /// check connectivity to remote.
        /// </summary>
        public void CheckConnectivity()
        {
            // Blocks until the status call completes; a failure surfaces from Wait wrapped in an
            // AggregateException.
            Client.Status()
                 .Wait();
        }
        //-> IRepositoryConnectivity

        public async Task<RepositorySessionStatus> GetStatus(IEnumerable<string>? actions = null)
        {
            // The placeholder Implementation is replaced only if the response carries a
            // ServerStatus item.
            var result = new RepositorySessionStatus
            {
                Implementation = "U4508-02:Unspecified",

                HostName = UriDiscriminator.GetHostName(Location),
                EndpointProtocol = Protocol,
                Location = Location
            };

            // Checked outside the try block, so a location without a host name throws to the
            // caller instead of coming back in result.Error.
            if (result.HostName is null)
                throw new ArgumentException("E5240-03: hostname argument required.");

            // A null actions sequence leaves Actions null rather than an empty list.
            var request = new StatusRequest
            {
                Actions = actions?.ToList()
            };
            StatusResponse response;

            try
            {
                Trace(Verbose, $"M4429-03: repository STATUS request ...", ObjectDebugFormatter.ToDebugString(request));

                response = await Client.Status(request);

                Trace(Verbose, "M4429-03: repository STATUS response:", ObjectDebugFormatter.ToDebugString(response));

                result.UserName = response.UPN;

                // Items are dispatched by runtime type; if several items of one kind arrive, later
                // ones overwrite earlier fields, except endpoint locations, which accumulate.
                foreach (var item in response.Items)
                {
                    if (item is SessionStatus session)
                    {
                        result.ActiveQuota = session.ActiveQuota;
                        result.AssertedQuota = session.AssertedQuota;
                        result.SessionIdentifier = session.SessionIdentifier;
                        result.AuthenticationMethod = session.AuthenticationMethod;
                        result.GeneralAccess = session.GeneralAccess.ToString();
                        result.BSPurchased = session.BSPurchased;
                        result.BSUsed = session.BSUsed;
                    }
                    else if (item is StorageStatus storage)
                    {
                        result.StorageKey = storage.StorageKey;
                        result.DisplayName = storage.StorageName;
                    }
                    else if (item is RepositoryStatus rstatus)
                    {
                        result.Owner = rstatus.Owner;
                        result.RepositoryServices = rstatus.Services?.ToList();
                        result.Location = Location;
                        // Distributed repositories skip the owner-name check; for any other kind a
                        // mismatch throws inside the try, so the call ends with result.Error set
                        // and IsConnected left false.
                        switch (rstatus.Kind)
                        {
                            case RepositoryKind.Distributed:
                                break;
                            default:
                                CheckRepositoryOwnerName(result.HostName, rstatus);
                                break;
                        }
                        result.IsDistributed = rstatus.Kind == RepositoryKind.Distributed;
                    }
                    else if (item is RepositoryCertificateStatus certificate)
                    {
                        // Only the certificate marked as the repository owner's is kept;
                        // certificates with other purposes are ignored.
                        if (certificate.Purpose == "RepositoryOwner")
                        {
                            result.Certificate = certificate.Certificate;
                        }
                    }
                    else if (item is ServerStatus serverstatus)
                    {
                        result.Implementation = serverstatus.ProductName;
                        result.ServerVersion = serverstatus.SoftwareVersion;
                        result.AcceptsClientCertificates = serverstatus.AcceptsClientCertificates;
                        result.ServerTimestamp = serverstatus.Timestamp;
                    }
                    else if (item is NodeStatus nodestatus)
                    {
                    }
                    else if (item is RepositoryEndpointInfo epinfo)
                    {
                        // Created lazily, so EndpointLocations stays null when the server lists no
                        // endpoints.
                        if (result.EndpointLocations is null)
                            result.EndpointLocations = new List<string>();

                        result.EndpointLocations.Add(epinfo.Location);
                    }
                    else
                    {
                        // Reached only for item types not handled above; NodeStatus items match
                        // the empty branch and so produce no warning.
                        Warning(true,
                            "W4503-16:  status response item [" + item + "] was not used.");
                    }
                }

                // Reached only when every item was processed; marks recovery and logs the notice
                // only if the monitor reports a change of state.
                if (ReportNetworkStatus())
                {
                    Trace(ShowWarnings, LogSeverity.Notice,
                        $"M5154-03: repository {Location.Quote()} connection recovered.");
                }

                // Set only after the whole response was processed without an exception.
                result.IsConnected = true;
            }
            catch (Exception error)
            {
                // Failures are not rethrown: the pruned exception is returned in result.Error, and
                // a warning is logged only when the monitor sees a transition to disconnected.
                error = error.PruneToSignificant();

                if (ReportNetworkStatus(error))
                {
                    Warning(ShowWarnings,
                        $"W4515-15: repository {Location.Quote()} STATUS failed:",
                        Security?.ToDebugString(), error);
                }
                result.Error = error;
            }
            return result;
        }
        //-> IRepositoryStatusInquiry

        void CheckRepositoryOwnerName(string hostname, RepositoryStatus rstatus)
        {
            // Localhost connections accept any owner name with a warning and skip the recovery
            // report made at the end.
            if (hostname == "localhost")
            {
                Warning(ShowWarnings,
                    "M5260-13: repository owner " + rstatus.Owner.Quote() +
                    " accepted for localhost.",
                    ObjectDebugFormatter.ToDebugString(new { hostname, owner = rstatus.Owner, status = rstatus }));
                return;
            }

            // TryEnableTrustInteractive always returns false, so a mismatch on any host other than
            // localhost reports disconnection and throws RepositoryConnectException.
            if (!RepositoryNameValidator.MatchRepositoryOwnerName(hostname: hostname, ownername: rstatus.Owner))
            {
                bool x = TryEnableTrustInteractive();
                if (!x)
                {
                    string s = "E4515-14: repository " + Location.Quote() + " owner mismatch.";
                    Exception e = new RepositoryConnectException(s);
                    if (ReportNetworkStatus(e))
                    {
                        Warning(ShowWarnings, s,
                            ObjectDebugFormatter.ToDebugString(new { hostname, owner = rstatus.Owner, status = rstatus }));
                    }
                    throw e;
                }
            }
            // Reached on a matching owner name; marks the repository as recovered with the
            // monitor.
            ReportNetworkStatus();
        }

        bool TryEnableTrustInteractive()
        {
            return false;
        }

        /// <summary>
        /// Routes through the asynchronous GET so that the local cache is used, and blocks on its
        /// result; Head and Put below go straight to the client.
        /// </summary>
        public Stream? Get(byte[] streamkey, object? parameter = null)
            => (this as IStreamRepositoryAsync).Get(streamkey, parameter).Result;

        public bool Head(byte[] digest, object? parameter = null)
            => Client.Head(digest, parameter).Result;

        /// <summary>
        /// Put parameters are converted before sending; a type other than null or
        /// RepositoryRetentionParameters throws ArgumentException without contacting the server.
        /// </summary>
        public byte[] Put(Stream stream, object? parameter = null)
            => Client.Put(stream, parameter: ConvertPutParameters(parameter)).Result;

        async Task<Stream?> IStreamRepositoryAsync.Get(byte[] streamkey, object? parameters)
        {
            Exception? error = null;

            try
            {
                // Checks the local cache first; the remote GET happens only when the key is absent
                // there.
                var init = ((IStreamRepository)LSR).Head(streamkey);
                if (!init)
                {
                    Trace(Verbose,
                        $"M4375-06: CUBE method GET stream {streamkey.To20String()} {Location.Quote()} ...");

                    // The network stream is disposed once it has been installed into the cache,
                    // and the caller receives a separate stream read from the cache.
                    using var stream = await Client.Get(streamkey, null);
                    await LSR.InstallStreamAsync(stream);
                }
                return LSR.ReadFile(streamkey);
            }
            catch (Exception skerror)
            {
                error = skerror.PruneToSignificant();
                // Rethrows the pruned exception with its stack trace kept, after recording it for
                // the log written in finally.
                throw error.PreserveStackTrace();
            }
            finally
            {
                // Writes one log entry per call: a success at Information only with ShowIO on, a
                // failure at Warning with ShowIO or ShowWarnings on.
                Trace(
                    ShowIO || error is not null && ShowWarnings,
                    error is null ? LogSeverity.Information : LogSeverity.Warning,
                    $"W5130-01: CUBE method GET stream {streamkey.To20String()} from {Location.Quote()}" +
                    (error is not null ? " failed [" + error.GetType().Name + "]" : " successful") + ":",
                    error);
            }
        }


        async Task<IEnumerable<byte[]>> IStreamRepositoryAsync.Head(IEnumerable<byte[]> streamkeys)
            => await Client.Head(streamkeys);

        async Task<byte[]> IStreamRepositoryAsync.Put(Stream source, object? p)
        {
            var pp = ConvertPutParameters(p);
            var result = await Client.Put(source, parameter: pp);
            return result;
        }

        public async Task<DORLERIA.Publications.Data.PublicationResult> Write(DORLERIA.Repositories.Data.PublicationWriteParameters argument, object? attachmentsigner = null)
        {
            // Anchors are validated before any conversion, so an invalid list fails before signing
            // or network work.
            var anchors = ValidateAnchors(argument.Anchors);

            var parameters = new DORLERIA.Drivers.CUBE.Converters.ParameterConverter().ConvertAttachParameters(argument);
            // Sets the retention policies on the converted parameters, which every anchor's clone
            // inherits.
            parameters.Retention = ConvertRetentionParameterList(argument.Retention);
            // A null signer falls back to the driver's own security context.
            var signer = ValidateAttachmentSigner(attachmentsigner);

            // Each anchor gets its own clone because AttachOne stores an anchor-specific signature
            // in the parameters it receives, so one anchor's signature is not left in the
            // parameters used for another.
            var tasks = anchors.Select(async a => await AttachOne(a, parameters.Clone(), signer));
            // Attaches run concurrently; if any one of them fails, awaiting WhenAll throws and no
            // result is returned.
            var responses = await Task.WhenAll(tasks.ToArray());

            var result =
            new DORLERIA.Publications.Data.PublicationResult
            {
                ContentKey = parameters.ContentKey,
                ContentType = parameters.ContentType,
                Index = parameters.Index
            };
            // One binding per server result across all anchors, e.g. three anchors each answered
            // with one result give three bindings.
            result.Bindings = responses.SelectMany(BuildAttachBinding).ToList();
            return result;
        }
        //-> IPublicationService

        public IPublicationEnumerator Read(PublicationReadParameters argument, ICertificateResolver resolver)
        {
            // Without an After value the reader starts from default(DateTime).
            return new CubePublicationReader(
                this,
                resolver,
                argument.AnchorKey,
                argument.ContentType
            )
            {
                After = argument?.After ?? default,
                Forward = argument.Forward
            };
        }
        //-> IPublicationService

        public async Task<bool> ValidateSignature(DORLERIA.Publications.Data.PublicationSignature result, ICertificateResolver? resolver)
        {
            var signaturevalid = false;

            // A null signature throws ArgumentNullException before the try, so it is not turned
            // into a Failed disposition.
            result = result ?? throw new ArgumentNullException(nameof(result));

            ISecurityContext signercontext;

            try
            {
                // Signature data of any other type is rejected inside the try and ends as Failed.
                if (result.OriginalData is not CubeSignatureData sigdat)
                {
                    throw new ArgumentException("E4918-16: expected [CubeSignatureData], got [" + result.OriginalData + "].");
                }

                // Without a resolver the signature is marked Unvalidated and false is returned,
                // with the warning logged only on the first such call.
                if (resolver is null)
                {
                    result.Disposition = SignatureDisposition.Unvalidated;
                    if (!_wasresolvermissing)
                    {
                        _wasresolvermissing = true;
                        Warning(Verbose,
                            $"W4510-37: certificate resolver unavailable.",
                            Log.GetStackTrace());
                    }
                    //-> signaturevalid remains False
                }
                else
                {
                    // Resolves the signer's certificate from the user name; an unresolved lookup
                    // throws, and the signature ends as Failed with the error attached.
                    signercontext = await LookupCertificate(resolver, result.UserName);

                    signaturevalid = base.ValidateSignature(sigdat, signercontext);

                    result.Disposition =
                    !signaturevalid
                    ? SignatureDisposition.NotValid
                    : SignatureDisposition.Valid;
                }
            }
            catch (Exception ex)
            {
                ex = ex.PruneToSignificant();

                result.Disposition = SignatureDisposition.Failed;
                result.Error = ex;

                Warning(true, "W4510-03: signature validation failed: " + ex.Message, ex);
            }
            // True only when the Valid disposition was set; Unvalidated, NotValid and Failed all
            // return false.
            return signaturevalid;
        }

        async Task<SubscriptionResult> ISubscriptionService.RegisterManifest(SubscriptionParameters parameters)
        {
            // Maps the subscription action, content type and content one to one onto a manifest
            // request; only disposition and content are copied back.
            var request = new ManifestRequest
            {
                Action = parameters.Action,
                ContentType = parameters.ContentType,
                Content = parameters.Content
            };

            var response = await Client.Manifest(request);

            var result = new SubscriptionResult();
            result.Disposition = response.Disposition;
            result.Content = response.Content;
            return result;
        }

        Task<RetentionPolicyInfo?> IRetentionControl.GetPolicyInfo(string storagegroup)
        {
            // Policy info cannot be queried through this driver; the call always throws.
            throw new NotSupportedException();
        }

        async Task<RetentionStreamCollection?> IRetentionControl.GetStreamInfos(string policykey)
        {
            // Queries the streams retained under the single policy named by policykey.
            var request = new DRATAVEL.Data.RetentionRequest
            {
                Action = RetentionAction.Query,
                Parameters = []
            };

            request.Parameters.Add(
                new DRATAVEL.Data.RetentionParameters
                {
                    PolicyName = policykey
                }
            );

            var response = await Client.Retain(request);

            // Flattens the per-policy results into one list.
            var result = ConvertRetentionStreamCollection(response.Results);

            return result;
        }

        async Task IRetentionControl.Unretain(string storagegroup, IEnumerable<byte[]> keys)
        {
            // Releases the given keys from the retention policy named by storagegroup; the key
            // sequence is materialized into the request.
            var request = new DRATAVEL.Data.RetentionRequest
            {
                Action = RetentionAction.ReleaseKeys,
                Parameters = [],
                Affected = new StreamKeySet { StreamKeys = keys.ToList() }
            };

            request.Parameters.Add(
                new DRATAVEL.Data.RetentionParameters
                {
                    PolicyName = storagegroup
                });

            var response = await Client.Retain(request);
        }

        #region -- utilities --

        /// <summary>
        /// Null means signing with the driver's own Security; any value that is not an
        /// ISecurityContext throws NotSupportedException.
        /// </summary>
        private ISecurityContext ValidateAttachmentSigner(object? argument) => argument switch
        {
            ISecurityContext sc => sc,
            null => Security,
            _ => throw new NotSupportedException("E4838-04: attachment signer [" + argument + "] was not supported.")
        };

        /// <summary>
        /// Asks the resolver for the user's security context scoped to this repository's locator; a
        /// lookup result without Security throws CertificateUnresolvedException.
        /// </summary>
        private async Task<ISecurityContext> LookupCertificate(ICertificateResolver resolver, string username)
        {
            // E4840-51: resolver requires CertificateLookupParameters; driver must supply it.
            var clp = new CertificateLookupParameters
            {
                // E4840-52: repository locator derived from driver Location.
                Affected = RepositoryManager.Instance.GetRepositoryLocator(Location),
                Security = Security
            };
            var rlookup = await resolver.Lookup(username, clp);
            var result = rlookup.Security ?? throw new CertificateUnresolvedException("E4510-30: certificate " + username.Quote() + " lookup failed using [" + resolver + "].");
            return result;
        }

        /// <summary>
        /// NEW and UPDATE count as attached, BLOCK as published, DENIED and OTHER as failed; any
        /// other value maps to Unspecified.
        /// </summary>
        DORLERIA.Publications.Data.PublicationBindingDisposition ConvertAttachDisposition(AttachDisposition disposition) => disposition switch
        {
            AttachDisposition.NEW or
            AttachDisposition.UPDATE => PublicationBindingDisposition.Attached,
            AttachDisposition.BLOCK => PublicationBindingDisposition.Published,
            AttachDisposition.DENIED or
            AttachDisposition.OTHER => PublicationBindingDisposition.Failed,
            _ => PublicationBindingDisposition.Unspecified,
        };

        /// <summary>
        /// Null yields no put parameters at all rather than an empty retention list.
        /// </summary>
        DRATAVEL.Data.PutParameters? ConvertPutParameters(object? p) => p switch
        {
            null => null,
            DORLERIA.Repositories.Data.RepositoryRetentionParameters rrp =>
                new DRATAVEL.Data.PutParameters
                {
                    Retention = ConvertRetentionParameterList(rrp)
                },
            _ => throw new ArgumentException("E5051-06: CUBE method PUT parameter [" + p + "] was not supported.")
        };

        /// <summary>
        /// Null entries are filtered out by OfType, so converting a single null gives an empty list
        /// rather than an exception.
        /// </summary>
        List<DRATAVEL.Data.RetentionParameters> ConvertRetentionParameterList(params DORLERIA.Repositories.Data.RepositoryRetentionParameters[] rrp) =>
        rrp.OfType<DORLERIA.Repositories.Data.RepositoryRetentionParameters>()
            .Select(ConvertRetentionParameters).ToList();

        DRATAVEL.Data.RetentionParameters ConvertRetentionParameters(DORLERIA.Repositories.Data.RepositoryRetentionParameters rrp) => new DRATAVEL.Data.RetentionParameters
        {
            PolicyName = rrp.PolicyName
        };

        RetentionStreamCollection ConvertRetentionStreamCollection(List<RetentionResult> results)
        {
            // Results whose StreamInfos is null are skipped before flattening, so an empty or
            // all-null result list gives an empty collection.
            var result = new DORLERIA.Repositories.Data.RetentionStreamCollection
            {
                StreamInfos = results.Select(s => s.StreamInfos).OfType<IEnumerable<RetentionStreamStatus>>().SelectMany(c => c).Select(ConvertRetentionStreamStatus).ToList()
            };
            return result;
        }

        /// <summary>
        /// An item kind of 1 marks the stream as metadata; any other value marks it as not
        /// metadata.
        /// </summary>
        DORLERIA.Repositories.Data.RetentionStreamInfo ConvertRetentionStreamStatus(RetentionStreamStatus argument) => new DORLERIA.Repositories.Data.RetentionStreamInfo
        {
            StreamKey = argument.StreamKey,
            FileSize = argument.FileSize,
            IsMetadata = 1 == argument.ItemKind,
        };

        /// <summary>
        /// Builds one attach item with no action code, index "." when none is given, and ContentKey
        /// as the SHA-256 of the content bytes; content that is not a byte array throws, and as an
        /// iterator these checks run only when the result is enumerated.
        /// </summary>
        private IEnumerable<AttachParameters> BuildAttachParameters(DORLERIA.Repositories.Data.PublicationWriteParameters argument)
        {
            var inserted = new AttachParameters
            {
                ActionCode = AttachAction.None,
                Index = argument.AttachmentIndex ?? ".",
            };

            if (argument.Content is byte[] bytes)
            {
                inserted.ContentType = argument.ContentType;
                inserted.Content = bytes;
            }
            else throw new ArgumentException("E4447-07: attachment content required.");

            BuildAccessControl(inserted, argument.Readers, AccessPrivilege.Read);
            BuildAccessControl(inserted, argument.Writers, AccessPrivilege.Write);
            BuildAccessControl(inserted, argument.Owners, AccessPrivilege.Owner);

            inserted.ContentKey = inserted.Content?.ToSHA256();

            yield return inserted;
        }

        private void BuildAccessControl(AttachParameters inserted, List<string> names, AccessPrivilege privilege)
        {
            // Builds one entry per name, all with the given privilege; a null names list throws
            // ArgumentNullException from Select.
            inserted.AccessControl = new AttachmentAccessControl
            {
                Entries = names.Select(n => new AccessControlEntry()
                {
                    Privilege = privilege,
                    UserName = n
                }).ToList()
            };
        }

        private IEnumerable<PublicationBinding> BuildAttachBinding(AttachResponse response)
        {
            // Yields one binding per server result; every binding carries the response's anchor
            // key and this driver's Location.
            foreach (var ares in response.Results)
            {
                var result = new DORLERIA.Publications.Data.PublicationBinding
                {
                    AnchorKey = response.AnchorKey,

                    // G4540-52: Bindings are the result of the publication and need not agree
                    // with the submited binding even when the result is a success.  The binding
                    // is a matched pair of publication request inputs with a result.  The Update
                    // time and repository locator comes from the binding.

                    PublicationTime = ares.UpdateTime,
                    RepositoryURI = Location,
                    Disposition = ConvertAttachDisposition(ares.Disposition),
                    ErrorMessage = ares.ErrorMessage
                };
                yield return result;
            }
        }

        async Task<AttachResponse> AttachOne(byte[] anchorkey, AttachParameters insert, ISecurityContext signer)
        {
            // A signature already present in the parameters is kept; otherwise one is computed
            // from the signer, the anchor key and the parameters.
            if (insert.Signature is null)
            {
                insert.Signature = CubeExtensions.ComputeAttachmentSignature(signer, anchorkey, insert);
            }
            // Sends the item as a one-element batch for this single anchor.
            var response = await Client.Attach(anchorkey, new[] { insert });

            return response;
        }

        #endregion
    }
}
