namespace QUASADEX.Security.Remoting
{
    using QUASADEX.Commands;
    using QUASADEX.Commands.Content.Specifiers;
    using QUASADEX.Commands.Security;
    using QUASADEX.Commands.Security.Remoting;
    using QUASADEX.ContentTypes.Security;
    using QUASADEX.Exceptions;
    using QUASADEX.Extensions;
    using Common;
    using global::Security;
    using global::Security.Exceptions;
    using global::Security.Interfaces;
    using global::Security.Interfaces.KeyStores;
    using global::Security.Principals;
    using global::Security.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Represents a key-store provider that is managed by the remote service endpoint.
    /// </summary>
    internal class RemoteKeyStoreProvider : IKeyStoreProvider, IRemotePrincipalTerminal
    {
        /// <summary>
        /// The client that stubifies key-store services.
        /// </summary>
        private readonly IRemotePrincipalTerminal _terminal;

        /// <summary>
        /// Whether the to create the key-store if it doesn't exist.
        /// </summary>
        public bool CreateIf { get; }

        /// <summary>
        /// The key-store label.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// A proxy cache.
        /// </summary>
        private readonly Dictionary<Type, object> _proxies;

        /// <summary>
        /// Gets the remote key-store handle.
        /// </summary>
        public RemoteKeyStoreReference Handle => _handle.Value;

        /// <summary>
        /// The inner handle container.
        /// </summary>
        private Lazy<RemoteKeyStoreReference> _handle;

        /// <summary>
        /// Gets the parent service.
        /// </summary>
        public RemoteKeyStoreManager Parent { get; }

        /// <summary>
        /// Gets the remote execution target.
        /// </summary>
        public IExecutionTarget Remote { get; }

        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="parent">
        /// The remote key-store provider, which is used to manage the remote key-store lifetimes.
        /// </param>
        /// <param name="remote">
        /// The remote protocol host or peer responsible for servicing key-store requests.
        /// </param>
        /// <param name="label">
        /// The label of the key-store to open.
        /// </param>
        public RemoteKeyStoreProvider(RemoteKeyStoreManager parent, IExecutionTarget remote, string label, bool create)
        {
            Parent = parent ?? throw new ArgumentNullException();
            Remote = remote ?? throw new ArgumentNullException();
            Label = label;
            CreateIf = create;
            _terminal = new SecurityRemotingClient(this, null);
            _proxies = new Dictionary<Type, object>();
            // Starts with an unforced lazy handle, so constructing a provider sends nothing to the
            // remote endpoint until the first transaction.
            InvalidateHandle();
        }

        /// <summary>
        /// Invalidates the current handle so that a new one is acquired when it is next required.
        /// </summary>
        private void InvalidateHandle()
        {
            // Swapping in a fresh Lazy discards a stale handle; the next read of Handle calls
            // AcquireHandle again.
            _handle = new Lazy<RemoteKeyStoreReference>(ValidateHandle);
        }

        /// <summary>
        /// Acquires a handle for the key-store.
        /// </summary>
        /// <returns>
        /// The key-store handle.
        /// </returns>
        private RemoteKeyStoreReference ValidateHandle()
        {
            return Parent.AcquireHandle(Label, CreateIf);
        }

        /// <summary>
        /// Disposes the remote key-store provider.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Gets a service from the provider.
        /// </summary>
        /// <param name="type">
        /// The service type.
        /// </param>
        /// <returns>
        /// The service or null if the provider cannot provide it.
        /// </returns>
        public object GetService(Type type)
        {
            if (typeof(IKeyStoreService).IsAssignableFrom(type))
            {
                object proxy;
                lock (_proxies)
                {
                    if (!_proxies.TryGetValue(type, out proxy))
                    {
                        // Proxies are cached per requested interface type, so repeated GetService
                        // calls for the same type return the same proxy.
                        proxy = KeyStoreServiceSerializerFactory.CreateProxy(_terminal, Label, type);
                        _proxies.Add(type, proxy);
                    }
                }

                return proxy;
            }
            // Types that are not key-store services yield null rather than an exception, matching
            // the IServiceProvider contract.
            return null;
        }

        /// <summary>
        /// Transmits a remote request.
        /// </summary>
        /// <param name="request">
        /// The serialized request.
        /// </param>
        /// <returns>
        /// Returns the serialized response.
        /// </returns>
        public object Transact(object request)
        {
            RemoteKeyStoreTransactResult result = null;
            var command = new RemoteKeyStoreTransactCommand();
            var input = ValidateRequest(request);
            command.Input = input;
            // The loop runs at most twice: one attempt with the current handle and, for a
            // handle-related failure, one more with a newly acquired handle.
            for (var retry = false; ; )
            {
                // The handle is re-read on each pass so a retry after InvalidateHandle picks up
                // the newly acquired handle.
                command.Handle = Handle;
                try
                {
                    Remote.ExecuteExtract(out result, command);
                    retry = false;
                }
                catch (Exception ex)
                {
                    // Unwraps command error wrappers so the retry decision is based on the
                    // underlying cause, while throw below still rethrows the original exception.
                    ex = ExtractSignificantException(ex);
                    // The retry flag stops a second failure from triggering another
                    // re-acquisition, preventing an endless loop against a persistently failing
                    // endpoint.
                    if (retry == false && ShouldReAcquireHandle(ex))
                    {
                        retry = true;
                        InvalidateHandle();
                        continue;
                    }
                    throw;
                }
                break;
            }
            // An empty result or missing output is reported with the request text, which
            // distinguishes a silent endpoint from a thrown error.
            if (result == null || result.Output == null)
            {
                throw new KeyStoreRemotingException("E2354-19: remote key store did not receive a response to [" + input + "].");
            }

            return result.Output.Data;
        }

        /// <summary>
        /// Gets a value indicating that the key is still good and that operations can be retried.
        /// </summary>
        /// <param name="ex">
        /// The exception that has been raised by the atempted key-store operation.
        /// </param>
        /// <returns>
        /// True if the operation should be retried.
        /// </returns>
        private bool ShouldReAcquireHandle(Exception ex)
        {
            // A handle-mapping failure means the remote side no longer knows this handle, so
            // acquiring a new one can succeed.
            if (ex is SecurityHandleMappingException)
            {
                return true;
            }
            // Serialization failures are also treated as recoverable by re-acquiring the handle.
            if (ex is SecuritySerializationException)
            {
                return true;
            }
            // Any other error is logged as an alert and then rethrown by the caller without a
            // retry.
            Log
                .CreateDebug()
                .WithSeverity(LogSeverity.Highlight)
                .WithHeader("R2957-05: RKS should retry error [" + ex.GetType().Name + "]:")
                .WithData(ex)
                .Submit();
            return false;
        }

        /// <summary>
        /// Extracts the "most" suspect exception when the remote service has ellected to serialize command error information into the exception.
        /// </summary>
        /// <param name="ex">
        /// The exception that has been raised during execution of a remote operation.
        /// </param>
        /// <returns>
        /// The most significant exception.
        /// </returns>
        private Exception ExtractSignificantException(Exception ex)
        {
            // Stops at a wrapper without an inner exception, so the method never returns null.
            while (ex is CommandErrorInfoException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex;
        }

        private BinaryContentSpecifier ValidateRequest(object argument)
        {
            // Only streams are accepted; the content type tags the bytes as security remoting
            // protocol data for the remote side.
            if (argument is Stream stream)
            {
                return new BinaryContentSpecifier(stream)
                {
                    ContentType = new SecurityRemotingProtocolContentType()
                };
            }
            throw new ArgumentException("E2958-09: RKS request argument [" + argument + "] was not accepted.");
        }
    }
}
