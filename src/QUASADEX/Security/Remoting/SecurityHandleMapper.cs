namespace QUASADEX.Security.Remoting
{
    using QUASADEX.Handles;
    using QUASADEX.Interfaces;
    using QUASADEX.Security.Abstract;
    using QUASADEX.StereoTypes.Managers;
    using Common;
    using global::Security.Interfaces;
    using global::Security.Interfaces.KeyStores;
    using global::Security.Serialization;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds a sparse collection of handles.
    /// </summary>
    internal class SecurityHandleMapper : ManagerObject, ISecurityHandleMapper
    {
        /// <summary>
        /// A list of handles that are being referenced.
        /// </summary>
        private readonly Dictionary<string, object> _handles;

        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="et">
        /// The execution target that is used to serve this remote principal.
        /// </param>
        public SecurityHandleMapper(IExecutionTarget et)
            : base(et)
        {
            _handles = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets a value indicating whether to log each request.
        /// </summary>
        protected virtual bool Verbose => false;

        /// <summary>
        /// Gets a value indicating whether to report bad handle requests.
        /// </summary>
        protected virtual bool ShowWarnings => false;

        /// <summary>
        /// Submits a warning.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="data">
        /// The contextual data.
        /// </param>
        protected void Warning(string message, object data = null)
        {
            if (Verbose || ShowWarnings)
            {
                Log.CreateWarning()
                    .WithHeader(message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Submits a status message if verbose mode is enabled.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        protected void Status(string message)
        {
            if (Verbose)
            {
                Log.Status("{0}", message);
            }
        }

        /// <summary>
        /// Gets the stereotype of the object's manager.
        /// </summary>
        /// <returns>
        /// The manager's stereo type.
        /// </returns>
        public override StereoType GetKind() => new KeyStoreHandleMapperManagerStereoType();

        /// <summary>
        /// Maps the provided identifier to a handle.
        /// </summary>
        /// <param name="ec">
        /// The execution context.
        /// </param>
        /// <param name="identifier">
        /// The identifier to lookup.
        /// </param>
        /// <returns>
        /// The handle.
        /// </returns>
        public object MapHandle(IExecutionContext ec, string identifier)
        {
            object handle;
            lock (_handles)
            {
                _ = _handles.TryGetValue(identifier, out handle);
            }
            // An unknown identifier yields null rather than an exception; callers must handle a
            // null handle.
            if (handle == null)
            {
                // This warning only appears when Verbose or ShowWarnings is overridden to true,
                // since both default to false.
                Warning("E2173-18: RKS received invalid handle " + identifier.Quote() + ".");
            }
            return handle;
        }

        /// <summary>
        /// Registers a handle in the manager.
        /// </summary>
        /// <param name="handle">
        /// The handle.
        /// </param>
        /// <returns>
        /// A string identifier for the type.
        /// </returns>
        public string RegisterHandle(object handle)
        {
            // Identifiers are random session identifiers in base-32 so clients cannot predict or
            // enumerate other registered handles; Add would throw on a repeated identifier.
            string identifier = SessionIdentifier.CreateRandom().Data.ToBase32();
            // Unsupported handle types are rejected before the lock is taken, so nothing is
            // registered for them.
            handle = ValidateSupportedType(handle);
            lock (_handles)
            {
                _handles.Add(identifier, handle);
                Status("M2173-43: remote key-store handle " + identifier + " was registered with [" + handle + "].");
            }
            return identifier;
        }

        /// <summary>
        /// Removes a handle from the manager.
        /// </summary>
        /// <param name="ec">
        /// The execution context.
        /// </param>
        /// <param name="identifier">
        /// The identifier to remove from the handle table.
        /// </param>
        public void UnRegisterHandle(IExecutionContext ec, string identifier)
        {
            lock (_handles)
            {
                // Removing an unknown identifier is a silent no-op, so a repeated close does not
                // fail.
                if (_handles.TryGetValue(identifier, out var handle))
                {
                    _ = _handles.Remove(identifier);
                    Status("M2173-73: remote key-store handle " + identifier + " was unregistered, " + _handles.Count + " remaining.");
                }
            }
        }

        /// <summary>
        /// Gets a service server stub.
        /// </summary>
        /// <param name="handle">
        /// The handle for the service.
        /// </param>
        /// <param name="iftype">
        /// The interface of the service.
        /// </param>
        /// <returns>
        /// The stub.
        /// </returns>
        public IKeyStoreServiceServerStub GetServiceStub(IServiceProvider handle, Type iftype)
        {
            return KeyStoreServiceSerializerFactory.CreateStub(handle, iftype);
        }

        /// <summary>
        /// Validates that the object is a support type of handle.
        /// </summary>
        /// <param name="handle">
        /// The requested handle.
        /// </param>
        /// <returns>
        /// The accepted handle.
        /// </returns>
        private object ValidateSupportedType(object handle)
        {
            // Only key-store handles and certificate-request handles can be registered; anything
            // else, including null, throws NotSupportedException.
            if (handle is IKeyStoreHandle || handle is ICertificateRequestHandle)
            {
                return handle;
            }
            throw new NotSupportedException("E2175-01: argument [" + handle + "] is not supported.");
        }
    }
}
