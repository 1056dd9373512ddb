/*
 * Exposes the contingent operations of ICUBE4365Client over one contingent client node. Each
 * request method builds an operation object, gives it the security context, runs it through
 * Node.Execute and copies the operation's output into a response object; exceptions from Execute
 * are not caught and reach the caller. The security context is built from the user certificate on
 * first use and is null when no certificate was given. Notification listeners are kept per
 * instance name, and only the call that creates one registers it with the node.
 */
using BRIVOTEC.Consensus.Client.Events;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Contingent;
using BRIVOTEC.Security;
using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace BRIVOTEC.Consensus.Client
{
    using Common;
    using Operations;

    public class CubeContingentClient : ICUBE4365Client, IDisposable
    {
        public IAccessTokenFactory TokenFactory { get; set; }

        public string Location { get; set; }

        public bool UseWebSocket { get; set; }

        protected IContingentClientNode Node { get; }

        public X509Certificate2 UserCredential { get; }

        /// <summary>
        /// Read by every operation; the first read runs ValidateSecurityContext, and the Lazy keeps
        /// that result, including null, for the lifetime of the client.
        /// </summary>
        public IClientSecurityContext Security => _security.Value;

        private readonly System.Lazy<IClientSecurityContext>
        _security;

        public object Credential { get; set; }

        public CubeContingentClient(IContingentClientNode node, X509Certificate2 cred)
        {
            // A null node throws here, so every later Node.Execute call can rely on it.
            Node = node ?? throw new ArgumentNullException(nameof(node));
            UserCredential = cred;

            _security = new Lazy<IClientSecurityContext>(ValidateSecurityContext);
            _listeners = new Dictionary<string, NotificationListener>();
        }

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        IClientSecurityContext ValidateSecurityContext()
        {
            return UserCredential == null ? null : new ClientSecurityContext(UserCredential);
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Sends one attach operation per parameter set, one after another, and checks each
        /// response instead of stopping at the first problem. Missing responses, a result count
        /// other than one and error dispositions are gathered; if any were gathered, an
        /// AggregateException is thrown and the results already collected are not returned. With
        /// three parameter sets where the second gets an error disposition, two results are
        /// collected but the call throws with one inner exception. With no parameter sets, the
        /// response holds an empty result list.
        /// </summary>
        public async Task<AttachResponse> Attach(byte[] anchorkey, params AttachParameters[] parameters)
        {
            var errors = new List<Exception>();
            // The key is parsed once and shared by every attach operation in the loop.
            var key = ConsensusKeyFactory.FromBytes(anchorkey);

            var result = new AttachResponse()
            {

                AnchorKey = anchorkey,
                Results = new List<AttachResult>()
            };

            foreach (var p in parameters)
            {

                using var attach = new AttachOperation(key, p)
                {
                    Security = Security
                };

                // An exception from Execute is not gathered like the checks below; it leaves the
                // loop and ends the whole call.
                await Node
                    .Execute(attach)
                    ;

                var response = attach.AttachResponse;

                if (response == null)
                {
                    errors.Add(new ApplicationException("E4769-14: attach response not received."));
                    continue;
                }

                // A null result list compares unequal to 1 through the lifted comparison, so it
                // counts as incomplete, as do two or more results.
                if (1 != response.Results?.Count)
                {
                    errors.Add(new ApplicationException("E4771-01: attach response incomplete."));
                    continue;
                }

                var ar = response.Results.First();

                if (ar.Disposition == AttachDisposition.ErrorResponse)
                {
                    var errmsg = ar.ErrorMessage ?? "E4771-02: attach result unspecified error.";

                    errors.Add(new ApplicationException(errmsg));
                    continue;
                }

                result.Results.Add(ar);
            }

            if (0 < errors.Count)
            {
                throw new AggregateException(errors);
            }

            return result;
        }

        private readonly Dictionary<string, NotificationListener>
        _listeners;

        /// <summary>
        /// Lookup and insert happen under the lock, so two callers with the same instance name get
        /// one shared listener; registration with the node happens outside the lock and only in the
        /// call that created the entry. A null instance name throws from the Dictionary.
        /// </summary>
        public Task<INotificationListener> CreateNotificationListener(string instance)
        {
            bool create = false;
            NotificationListener listener = null;

            lock (_listeners)
            {
                if (!_listeners.TryGetValue(instance, out listener))
                {
                    listener = new NotificationListener(this);
                    _listeners.Add(instance, listener);
                    create = true;
                }
            }

            if (create)
            {
                Node.RegisterNotificationListener(listener, false);
            }

            return Task.FromResult((INotificationListener)listener);
        }
        /// <summary>
        /// Adapts node notifications to the client-facing events: each notified key is raised as
        /// AnchorAttachment with the owning client as sender, and Dispose only raises Closed with
        /// null event arguments.
        /// </summary>
        private class NotificationListener : IContingentClientNotificationListener, INotificationListener, IDisposable
        {
            public CubeContingentClient Parent
            {
                get;
            }

            public event CubeNotificationEventHandler AnchorAttachment;
            public event EventHandler Closed;

            public NotificationListener(CubeContingentClient parent)
            {
                Parent = parent;
            }

            public void Dispose()
            {
                Closed?.Invoke(this, null);
            }

            public void Notify(ConsensusKey key)
            {
                var data = new NotificationIndication()
                {
                    AnchorKey = key.Bytes
                };

                AnchorAttachment?.Invoke(Parent, new CubeNotificationEventArgs(data));
            }
        }

        /// <summary>
        /// The operation writes the content into a new MemoryStream, and that same stream is
        /// returned to the caller.
        /// </summary>
        public async Task<Stream> Get(byte[] streamkey, object parameter = null)
        {
            var ckey = ConsensusKeyFactory.FromBytes(streamkey);
            var result = new MemoryStream();

            using var @get = new GetOperation(ckey)
            {
                Security = Security,
                Content = result
            };

            await Node.Execute(@get);
            return result;
        }

        public async Task<bool> Head(byte[] streamkey, object parameter = null)
        {
            var input = new StreamKeySet().WithStreamKey(streamkey);
            var output = await Head(input);

            // HEAD reports the keys the contingent does not hold (as CUBE_HEAD does), so the key
            // is present when it is not reported; no key reported leaves the list null.
            return !(output.StreamKeys?.Any() ?? false);
        }

        /// <summary>
        /// Gives back the keys the node reported for the batch, with an empty sequence in place of
        /// a null list.
        /// </summary>
        public async Task<IEnumerable<byte[]>> Head(IEnumerable<byte[]> keys)
        {
            var input = new StreamKeySet().WithStreamKeys(keys);
            var output = await Head(input);
            var result = output.StreamKeys ?? Enumerable.Empty<byte[]>();

            return result;
        }

        public async Task<StreamKeySet> Head(StreamKeySet argument)
        {
            using var head = new HeadOperation(argument)
            {
                Security = Security
            };

            await Node.Execute(head);

            return head.Output;
        }

        /// <summary>
        /// Only the response content is copied back; the request content and content type are
        /// passed through unchanged.
        /// </summary>
        public async Task<ManifestResponse> Manifest(ManifestRequest request)
        {
            using var manifest = new ManifestOperation()
            {
                Security = Security,
                RequestContent = request.Content,
                RequestContentType = request.ContentType
            };

            await Node.Execute(manifest);

            var response = new ManifestResponse
            {
                Content = manifest.ResponseContent
            };

            return response;
        }

        public Task<PullResult> Pull(PullParameters parameters)
        {
            throw new NotImplementedException();
        }

        public Task<PushResult> Push(PushRequest request)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The source must be seekable: it is rewound, hashed with SHA-256 from the start to form
        /// the content key, then rewound again so the put operation reads every byte. For a
        /// 500-byte stream left at position 100, all 500 bytes are hashed, not the last 400. The
        /// returned bytes are the operation's Key, not the locally computed hash.
        /// </summary>
        public async Task<byte[]> Put(Stream source, PutParameters parameter = null)
        {
            source.Position = 0;
            var contentkey = ConsensusKeyFactory.FromBytes(source.ToSHA256());
            source.Position = 0;

            using var put = new PutOperation(contentkey, source)
            {
                Security = Security,
                Parameters = parameter
            };

            await Node.Execute(put);

            var result = put.Key.Bytes;

            return result;
        }
        public async Task<QueryResponse> Query(QueryRequest request)
        {
            var anchor = ConsensusKeyFactory.FromBytes(request.AnchorKey);

            using var query = new QueryOperation(anchor)
            {
                Security = Security
            };

            // Parameters are only assigned when the request has them, so a null keeps whatever the
            // operation holds by default.
            var p = request.Parameters;

            if (p != null)
            {
                query.Parameters = p;
            }

            await Node.Execute(query);

            var response = new QueryResponse()
            {
                AnchorKey = request.AnchorKey,
                Attachments = query.QueryResponse.Attachments
            };

            return response;
        }
        public async Task<RetentionResponse> Retain(RetentionRequest request)
        {
            using var retain = new RetainOperation
            {
                Security = Security,
                Action = request.Action,
                Affected = request.Affected,
                Parameters = request.Parameters
            };

            await Node.Execute(retain);

            // ToList copies the operation's sequences into lists while the operation is still
            // alive, before the using declaration disposes it at the end of the method.
            return new RetentionResponse
            {
                Policies = retain.Policies.ToList(),
                Results = retain.Results.ToList()
            };
        }
        public async Task<StatusResponse> Status(StatusRequest request = null)
        {
            using var operation = new StatusOperation()
            {
                Security = Security
            };

            await Node.Execute(operation);

            // Only the first status response is returned, or null when the operation produced
            // none.
            var response = operation
                .Responses
                .FirstOrDefault()
                ;

            return response;
        }

        public async Task<SubscribeResponse> Subscribe(SubscribeRequest request)
        {
            using var operation = new SubscribeOperation()
            {
                KeysToAdd = request.Add,
                KeysToRemove = request.Remove,
                Security = Security
            };

            await Node.Execute(operation);

            // The response is created empty and carries nothing from the operation, so returning
            // without an exception is the only sign of success.
            var response = new SubscribeResponse();
            return response;
        }

        public async Task<ControlResponse> Control(ControlRequest request)
        {
            using var control = new Operations.Abstract.ControlOperation
            {
                Security = Security,
                Action = request.Action,
            };

            await Node.Execute(control);

            var response = new ControlResponse
            {
                ContentType = control.OutputContentType,
                Content = control.Output.ToArray()
            };

            return response;
        }
    }
}
