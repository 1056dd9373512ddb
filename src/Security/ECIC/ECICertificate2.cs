/*
 * Implements an elliptic-curve implicit certificate as a chain of ImplicitCertificate entries,
 * with the root first and the leaf last. Its lifecycle is driven by CertificateState objects:
 * state-checked operations test the current state against marker interfaces such as
 * CanAddChainEntry or CanAcceptCertificate and then replace it. A chain comes from Load, which
 * deserializes a CertificateBody, or grows through AddChainEntry and Issue. ReceiveCertificate and
 * Accept then act on the last entry. Validate walks the chain root to leaf, deriving each level's
 * key from the one before through the IECIC service and checking accept signatures and
 * constraints. It caches the keys only when the leaf carries an Accept value. Every signature call
 * works on bytes from EncodeBindingData, and the entry's Accept value never enters those bytes.
 */
using Common;
using Security.Diagnostics;
using Security.ECIC.Elements;
using Security.ECIC.State;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.Methods;
using Security.Methods.Signature;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Security.ECIC
{
    /// <summary>
    /// GetService returns this same object for any of the interfaces listed here. The state, the
    /// chain and the cached keys are plain fields, changed in place by each call without locking.
    /// </summary>
    class ECICertificate2 :
        IECICertificateTemplate,
        IECICertificate,
        ICertificateOne,
        ICertificate,
        IServiceProvider,
        ICertificateKey,
        ICertificateValidation,
        ICertificateChain
    {
        public bool ShowValidationStatus
        {
            get
            {
                // This is read on every access, so switching the ValidationStatusTraceFlag takes
                // effect at the next root or self-signed check.
                return ClassTrace.IsTraceEnabled( typeof( ValidationStatusTraceFlag ) );
            }
        }

        /// <summary>
        /// Calls to Trace are removed at compile time unless the VERBOSE symbol is defined, and
        /// then their arguments are not evaluated either.
        /// </summary>
        [Conditional( "VERBOSE" )]
        void Trace( string format, params object[] args )
        {
            Common.Log.Debug( "[ECICertificate2] " + format, args );
        }

        void Warning( string message )
        {
            // The message is passed as a format argument so that braces inside constraint names
            // are not parsed as placeholders.
            Common.Log.Warning( "{0}", message );
        }

        /// <summary>
        /// Changed only through SetState. The type of the object carries the state, because
        /// CertificateState has no members.
        /// </summary>
        CertificateState _state; // current state of the certificate
        /// <summary>
        /// Index 0 is the root and the last element is the leaf. UPN, Accept, ReceiveCertificate
        /// and the cached key all use the last entry.
        /// </summary>
        List<ImplicitCertificate> _chain = new List<ImplicitCertificate>();
        /// <summary>
        /// Assigned only in ValidationCompleted. Element i holds the key derived for _chain[i], so
        /// the last element is the leaf key.
        /// </summary>
        Key[] _keys; // cache key material

        CertificateState State
        {
            get
            {
                return _state;
            }
        }

        public object Algorithm
        {
            get
            {
                // Returns a new ECICSignatureMethod instance on every read.
                return new ECICSignatureMethod();
            }
        }

        /// <summary>
        /// Raised synchronously from ValidateConstraints, once per chain entry, before that entry's
        /// constraints are checked.
        /// </summary>
        public event ValidationEventHandler Validation;

        protected ISecurityProtocolSerializer Serializer { get; set; }
        protected ISecurityProtocolSerializer BindingDataSerializer { get; set; }

        public ECICertificate2()
        {
            // Both serializer properties start out as the same ECICBERSerializer instance, whose
            // type table comes from ECICNetworkTypeSet.
            Serializer = BindingDataSerializer = new ECICBERSerializer();
            // Among the state-checked operations, CertificateInitial permits only Load and
            // AddChainEntry.
            SetState( new CertificateInitial() );
        }

        /// <summary>
        /// Implicit certificate entries of the chain.
        /// </summary>
        public IEnumerable<ImplicitCertificate> Chain
        {
            get
            {
                // Returns the backing list itself rather than a copy.
                return _chain;
            }
        }

        public int ChainLength
        {
            get
            {
                return _chain.Count;
            }
        }

        /// <summary>
        /// Get the certificate key.
        /// </summary>
        /// <remarks>
        /// If the key has not yet been established,
        /// this key raises an excpetion
        /// </remarks>
        /// <exception cref="InvalidOperationException">
        /// Thrown if no key is available.
        /// </exception>
        /// <returns>
        /// Key object identified by this certificate.
        /// </returns>
        public Key GetKey() => ValidateKeyAvailable();

        /// <summary>
        /// Check if the certificate is in good standing.
        /// </summary>
        public CertificateDisposition Disposition
        {
            get
            {
                // CertificateReady is abstract; among the states here only CertificateValidated
                // derives from it.
                if( State is CertificateReady )
                {
                    return CertificateDisposition.ready;
                }
                else if( State is CertificateAcceptPending )
                {
                    return CertificateDisposition.accept;
                }
                else
                {
                    // Any other state lands here, including CertificateReceived,
                    // CertificateAccepted, CertificateIssued and the loading states. Each read in
                    // such a state logs this warning.
                    Log.Warning( "W2438-18: certificate state " + State + " -> disposition unspecified." );

                    return CertificateDisposition.unspecified;
                }
            }
        }

        /// <summary>
        /// Return the user principal name associated with the certificate.
        /// </summary>
        public string UPN
        {
            get
            {
                // Last() throws InvalidOperationException when the chain is empty, for example on
                // a certificate that was just constructed.
                return _chain.Last().UPN;
            }
        }

        public bool IsValid
        {
            get
            {
                // True only while the state derives from CertificateReady.
                return Disposition == CertificateDisposition.ready;
            }
        }

        /// <summary>
        /// Identifier of the certificate key.
        /// </summary>
        public string KeyID
        {
            get
            {
                // Throws unless the state implements PublicKeyAvailable. The value is the leaf
                // key's ID in base32; CertHashString hex-encodes the same ID.
                return ValidateKeyAvailable().ID.ToBase32();
            }
        }

        public bool IsSelfSigned
        {
            get
            {
                // A single entry is both root and leaf. Validate and Accept branch on this same
                // count.
                return _chain.Count == 1;
            }
        }

        public string QualifiedName
        {
            get
            {
                // This inherits the exceptions of both parts, so it throws on an empty chain or
                // while the public key is not available.
                return UPN + "/" + KeyID;
            }
        }

        /// <summary>
        /// Re-encode the body of this certificate.
        /// </summary>
        /// <returns></returns>
        public byte[] GetEncodedCertificate( )
        {
            // The output round-trips through Load, because both use Serializer and a
            // CertificateBody.
            return Serializer.Serialize( GetBody() );
        }

        public object GetBody()
        {
            var cb = new CertificateBody();
            cb.Method = new EcicP256Sha256CertificateMethod();
            // ToList copies the list, but the entries are shared and are serialized with any
            // Accept values they hold.
            cb.Chain = Chain.ToList();

            return cb;
        }

        public Key[] GetChainKeys()
        {
            // Called here only for its state check. The leaf key it would return is also the last
            // element of the returned array.
            ValidateKeyAvailable();

            // Returns the cached array itself, which holds one key per chain entry with the root
            // first.
            return _keys;
        }

        /// <summary>
        /// Validate the sequence of certificates
        /// and return the instantiated certificate.
        /// </summary>
        /// <param name="sp">Service provider.</param>
        /// <returns>Certificate chain.</returns>
        /// <exception cref="SecurityProtocolException">
        /// Validation issue(s)
        /// </exception>
        public Key[] Validate( IServiceProvider sp )
        {
            IECIC p1 = sp.GetService<IECIC>();
            // With an empty chain the loop is skipped, this zero-length array is returned and the
            // state ends as CertificateAcceptPending.
            Key[] keys = new Key[_chain.Count];
            // Recomputed on every pass, so after the loop it only tells whether the leaf carries
            // an Accept value.
            bool final_accept_entry = false;

            //
            // If the key is not available, we can load it in this lower entry.
            // We have to go from lower entry to higher entry.
            //
            for( int i = 0; i < _chain.Count; i++ )
            {
                var iecc = _chain[i];
                bool is_last = (i + 1) == _chain.Count;

                final_accept_entry = is_last && iecc.Accept != null;

                // An Accept value on a non-leaf entry is still verified further below. Here it
                // only produces this optional warning.
                if( !is_last && iecc.Accept != null )
                {
                    if( ClassTrace.IsTraceEnabled( typeof( SpuriousCertificateAcceptTraceFlag ) ) )
                    {
                        Log.Warning( "spurious accept entry on level {0}, not needed.", i );
                    }
                }

                // Example with root, intermediate and leaf entries: pass 0 loads and trust-checks
                // the root key. Pass 1 derives keys[1] from keys[0] and the intermediate Gamma,
                // and pass 2 derives keys[2] from keys[1]. If only the leaf has Accept, the loop
                // ends with final_accept_entry true.
                if( i == 0 )
                {
                    if( _chain.Count == 1 )
                    {
                        // A lone entry is checked under the self-signed trust rule instead of the
                        // root rule.
                        keys[i] = ValidateSelfSigned( sp, iecc );
                    }
                    else
                    {
                        keys[i] = ValidateRootEntry( sp, iecc );
                    }
                }
                else
                {
                    // These issuer binding data are encoded the same way as in Issue and
                    // ReceiveCertificate, so the derived key depends on the same UPN, Gamma and
                    // issuer-selected constraints.
                    byte[] binding_data = EncodeBindingData( iecc, ConstraintSigners.Issuer );

                    // keys[i - 1] has always been filled by the previous pass or by the root
                    // branch.
                    keys[i] = p1.LoadCertificate( keys[i - 1], iecc.Gamma, binding_data );
                }

                if( iecc.Accept != null )
                {
                    // A failed check sets CertificateAcceptSignatureInvalid and throws, and the
                    // remaining entries are then never examined.
                    ValidateAcceptEntry( p1, keys[i], iecc );
                }

                // A throw from here stops the loop without changing the state and before any keys
                // are cached.
                ValidateConstraints( p1, keys[i], iecc );
            }

            if( final_accept_entry )
            {
                // Only this path caches the keys that GetKey, KeyID, CertHashString and
                // GetChainKeys read later.
                ValidationCompleted( keys, sp );
                // Among the states here, CertificateValidated is the only one marked both
                // PublicKeyAvailable and CanIssueCertificate.
                SetState( new CertificateValidated() );
            }
            else
            {
                if( State is CertificateAcceptPending )
                {
                    // this we expect.
                }
                else if( State is CertificateReceived )
                {
                    // After ReceiveCertificate the leaf has no Accept yet, so the certificate
                    // moves to pending. That state permits both Accept and AddChainEntry.
                    SetState( new CertificateAcceptPending() );
                }
                else
                {
                    Log.Warning( "certificate has no final accept in state [" + State + "], make pending." );
                    // This covers cases such as CertificateLoaded after loading a chain whose leaf
                    // has no Accept. The keys are still returned but are not cached.
                    SetState( new CertificateAcceptPending() );
                }
            }

            return keys;
        }

        /// <summary>
        /// Add a chain entry for issue.
        /// Only for issuer or device establishment.
        /// </summary>
        /// <param name="entry"></param>
        public void AddChainEntry( ImplicitCertificate entry )
        {
            // The states that permit this are CertificateInitial, CertificateIssueing and
            // CertificateAcceptPending. The entry is appended as the new leaf.
            if( State is CanAddChainEntry )
            {
                _chain.Add( entry );

                if( State is CertificateIssueing )
                {
                    // Only Issue enters CertificateIssueing. CertificateIssued implements no
                    // capability interface, so every state-checked operation is refused
                    // afterwards.
                    SetState( new CertificateIssued() );
                }
                else
                {
                    // Any other caller leaves the certificate waiting for Accept on the new leaf.
                    SetState( new CertificateAcceptPending() );
                }
            }
            else
            {
                throw new SecurityProtocolException( "U3506-20: unable to add entry in state " + State + "." );
            }
        }

        #region Issuer Methods

        /// <summary>
        /// Issue the certificate.
        /// </summary>
        /// <param name="sp">Service provider.</param>
        /// <param name="cckey">Key for this certificate.</param>
        /// <param name="cns">(optional) key constraints.</param>
        /// <param name="cakey">CA key for issue.</param>
        /// <param name="s">s value.</param>
        /// <exception cref="Exception">Thrown if method fails. Certificate state remains unchanged on exception.</exception>
        public void Issue( IServiceProvider sp, string sn, Key cckey, IEnumerable<Constraint> cns, Key cakey, out byte[] s )
        {
            // Among the states here only CertificateValidated carries CanIssueCertificate, so this
            // issuer's own chain must already have been validated with a final accept.
            if( !(State is CanIssueCertificate ) )
            {
                throw new SecurityProtocolException( "U3506-21: unabled to [Issue] in state [" + State.GetType().Name +  "]." );
            }

            // This state is what lets the AddChainEntry call at the end succeed and turn into
            // CertificateIssued.
            SetState( new CertificateIssueing() );

            IECIC protocol = sp.GetService<IECIC>();
            Key gamma, rpk;

            // gamma becomes the new entry's public Gamma, and rpk is passed only to
            // IssueCertificate.
            protocol.BeginCertificate( cckey, out gamma, out rpk );

            ImplicitCertificate nc = new ImplicitCertificate();

            nc.UPN = sn;
            nc.Gamma = gamma.RawData;

            if( cns != null )
            {
                nc.Constraints.AddRange( cns );
            }

            // Encoded before the entry joins the chain. The bytes cover UPN, Gamma and the
            // issuer-selected constraints, or only UPN and Gamma when a LegacyFormatConstraint is
            // present.
            byte[] binding_data = EncodeBindingData( nc, ConstraintSigners.Issuer );

            // s goes back to the caller, while the new entry carries no Accept value yet.
            s = protocol.IssueCertificate( binding_data, rpk, cakey );

            // The new entry is appended to this issuer certificate's own chain and becomes its
            // leaf.
            AddChainEntry( nc );
        }

        #endregion

        /// <summary>
        /// Receive the certificate.
        /// </summary>
        /// <param name="sp">Service provider.</param>
        /// <param name="cckey"></param>
        /// <param name="s"></param>
        /// <returns>RPK of the issuer (not necessarily the CA).</returns>
        public Key ReceiveCertificate( IServiceProvider sp, Key cckey, byte[] s )
        {
            // There is no state check here, only a length test. At least two entries are needed,
            // so the last entry is never the root.
            if( _chain.Count < 2 )
            {
                throw new Exception( "cannot receive chain now." );
            }

            ImplicitCertificate nc = _chain.Last();

            IECIC p = sp.GetService<IECIC>();
            // Encoded the same way Issue encoded this entry, so an unchanged entry yields the
            // bytes the issuer passed to IssueCertificate.
            byte[] binding_data = EncodeBindingData( nc, ConstraintSigners.Issuer );
            Key rpk = p.ReceiveCertificate( binding_data, cckey, s );

            // CertificateReceived permits Accept but not AddChainEntry.
            SetState( new CertificateReceived() );

            return rpk;
        }

        #region Acceptor methods

        /// <summary>
        /// Validate, and accept the certificate.
        /// </summary>
        /// <param name="sp">Service provider.</param>
        /// <param name="privatekey">RPK to accept the certificate.</param>
        /// <returns>Pinned certificate.</returns>
        /// <exception cref="SecurityProtocolException">Validation problem(s).</exception>
        public ICertificate Accept( IServiceProvider sp, Key privatekey )
        {
            IECIC p = sp.GetService<IECIC>();

            // Permitted in CertificateAcceptPending and CertificateReceived.
            if( State is CanAcceptCertificate )
            {
                ImplicitCertificate nc = _chain.Last();
                // Computed before Accept is set. Because binding data never include Accept, these
                // bytes match the ones ValidateAcceptEntry recomputes later for verification.
                byte[] binding_data = EncodeBindingData( nc, ConstraintSigners.Acceptor );

                if( _chain.Count == 1 )
                {
                    // ValidateAcceptKey first runs a full Validate, which typically moves the
                    // state to CertificateAcceptPending. For a single entry, a null key is
                    // rejected only after that validation.
                    ValidateAcceptKey( sp, nc, privatekey );
                    nc.Accept = p.AcceptCertificate( binding_data, privatekey );
                }
                else
                {
                    if( privatekey == null )
                    {
                        throw new ArgumentNullException( "private key required for accept." );
                    }

                    ValidateAcceptKey( sp, nc, privatekey );

                    nc.Accept = p.AcceptCertificate( binding_data, privatekey );

                    // Only the leaf keeps its Accept value. Validate needs just that one, and
                    // values on parents would only trigger spurious-accept warnings.
                    ClearParentAcceptEntries();
                }

                // CertificateAccepted is not PublicKeyAvailable, so the key accessors throw until
                // a later Validate finds the leaf's Accept and moves to CertificateValidated.
                SetState( new CertificateAccepted() );

                // Returns this same instance, whose leaf now holds the Accept value.
                return this;
            }
            else
            {
                throw new Exceptions.SecurityProtocolException( "unable to accept in state " + State + "." );
            }
        }

        #endregion

        /// <summary>
        /// Get the specified service.
        /// </summary>
        /// <param name="stype">Service object type.</param>
        /// <returns>null or object instance of Type stype.</returns>
        public object GetService( Type stype )
        {
            // Any interface or base type of the runtime type matches, so one object serves every
            // certificate interface it implements.
            if( stype.IsAssignableFrom( GetType() ) )
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Construct a certificate from bytes.
        /// </summary>
        /// <remarks>
        /// Throws if method fails.
        /// </remarks>
        /// <param name="bytes">Certificate network to load certificate from.</param>
        public void Load( byte[] bytes )
        {
            if( State is CertificateInitial )
            {
                // Set before deserializing. If Deserialize throws or returns the wrong type, the
                // state stays CertificateLoading and any later Load on this instance fails the
                // CertificateInitial check.
                SetState( new CertificateLoading() );

                object o = Serializer.Deserialize( bytes );
                // as yields null for any other object type, which leads to the ArgumentException
                // below.
                CertificateBody cb = o as CertificateBody;

                if( cb != null )
                {
                    // Entries are appended in serialized order with the root first, keeping any
                    // Accept values they carried.
                    _chain.AddRange( cb.Chain );

                    // CertificateLoaded permits no state-checked operation. Validate then chooses
                    // between CertificateValidated and CertificateAcceptPending.
                    SetState( new CertificateLoaded() );
                }
                else
                {
                    throw new ArgumentException( "E3506-22: certificate is not a [CertificateBody]." );
                }
            }
            else
            {
                throw new InvalidOperationException( "E3506-23: cannot load in current state." );
            }
        }

        /// <summary>
        /// Validate the supplied constraint or constraints.
        /// 
        /// If any constraint fails, a SecurityProtocolException is raised.
        /// 
        /// If a handler for [ValidationEventHandler] is provided, and the event on 
        /// return has ValidationEventArgs.Handled set to true, any constraints returned
        /// by ValidationEventArgs.Constraints are used to validate this certificate.
        /// </summary>
        /// <param name="key">Public key to validate</param>
        /// <param name="entry">Implicit certificate to validate</param>
        /// <exception cref="SecurityProtocolException">constraint(s) not validated.</exception>
        void ValidateConstraints( IECIC p, Key key, ImplicitCertificate entry )
        {
            // The handler receives the entry's own list. By returning with Handled set, it can
            // substitute the set that is actually checked.
            ECICValidationEventArgs e = new ECICValidationEventArgs();

            e.Code = ValidationEventCode.BeforeConstraints;
            e.Key = key;
            // All constraints are passed, whatever their Signers value.
            e.Constraints = entry.Constraints;

            TriggerValidationEvent( e );

            IEnumerable<Constraint> constraints;

            if( e.Handled )
            {
                // Reject only takes effect together with Handled.
                if( e.Reject )
                {
                    throw new SecurityProtocolException( "handler rejected event " + e.Code + "." );
                }
                else
                {
                    constraints = e.Constraints;
                }
            }
            else
            {
                constraints = entry.Constraints;
            }

            // Each constraint is dispatched by runtime type. ExternalConstraint, NoticeConstraint
            // and any unknown type only log warning W2198-01.
            foreach( var c in constraints )
            {
                if( c is ValidityPeriodConstraint )
                {
                    ValidateValidityPeriodConstraint( (ValidityPeriodConstraint)c );
                }
                else if( c is LegacyFormatConstraint )
                {
                    // Counts the whole set being checked, so any second constraint of any type
                    // fails here, matching the rule EncodeBindingData enforces.
                    if( constraints.Count() > 1 )
                    {
                        throw new Exception( "E2198-02: constraint [LegacyFormatConstraint] must be the only constraint." );
                    }
                }
                else if( c is ServiceEndPointConstraint )
                {
                    ValidateServiceEndPoint( (ServiceEndPointConstraint)c );
                }
                else if( c is ClassConstraint )
                {
                    ValidateClass( (ClassConstraint)c );
                }
                else
                {
                    Warning( "W2198-01: ECIC no method to validate [" + c + "]." );
                }
            }
        }

        private void ValidateClass( ClassConstraint cn )
        {
            // A switch on a string compares ordinally and case-sensitively, so "Device" or a null
            // identifier falls through to the throwing default.
            switch( cn.ClassIdentifier )
            {
                //
                // Device and Primary are currently accepted.
                //
                case "device":
                case "primary":
                    return;

                default:
                    throw new ArgumentException( "E2198-04: ECIC class " + cn.ClassIdentifier + " not supported." );
            }
        }

        void ValidateServiceEndPoint( ServiceEndPointConstraint cn )
        {
        }

        void ValidateValidityPeriodConstraint( ValidityPeriodConstraint cn )
        {
        }

        void ValidateAcceptEntry( IECIC p, Key key, ImplicitCertificate entry )
        {
            // Recomputes the acceptor binding data for this level, so the signature is checked
            // over the same bytes Accept passed to AcceptCertificate.
            byte[] binding_data = EncodeBindingData( entry, ConstraintSigners.Acceptor );

            if( !p.VerifySignature( binding_data, key, entry.Accept ) )
            {
                // The failure state is recorded before the throw, so Disposition reports
                // unspecified afterwards.
                SetState( new CertificateAcceptSignatureInvalid() );

                throw new SecurityProtocolException( "accept signature is invalid." );
            }
        }

        Key ValidateRootEntry( IServiceProvider sp, ImplicitCertificate entry )
        {
            IKeyStoreLoad store = sp.GetService<IKeyStoreLoad>();
            // A root has no parent key, so its Gamma is loaded directly from the key store instead
            // of being derived.
            Key key = store.LoadKey( entry.Gamma );

            ICertificateRootTrustProvider kv;
            // The trust provider is optional. Without one, the loaded key is returned without a
            // trust decision, and a warning appears only when validation status tracing is on.
            if( sp.TryGetService( out kv ) )
            {
                if( !kv.IsValidRootKey( key ) )
                {
                    if( ShowValidationStatus )
                    {
                        Common.Log.CreateWarning().WithEventCode( this, "ValidateRootEntry" )
                            .WithHeader( "root key {0} is not trusted by [{1}].", key.ID.ToBase32(), sp )
                            .Submit();
                    }

                    // The log line and the exception both use the base32 key ID, the same form
                    // that KeyID returns.
                    throw new SecurityProtocolException( "root key " + key.ID.ToBase32() + " is not trusted." );
                }
            }
            else
            {
                if( ShowValidationStatus )
                {
                    Common.Log.CreateWarning().WithEventCode( this, "ValidateRootEntry" )
                        .WithHeader( "root key {0} was not validated by [{1}].", key.ID.ToBase32(), sp )
                        .Submit();
                }
            }

            return key;
        }

        Key ValidateSelfSigned( IServiceProvider sp, ImplicitCertificate entry )
        {
            IKeyStoreLoad store = sp.GetService<IKeyStoreLoad>();
            // Follows the same flow as ValidateRootEntry but asks IsValidSelfSignedKey. It is used
            // only when the chain has exactly one entry.
            Key key = store.LoadKey( entry.Gamma );

            ICertificateRootTrustProvider kv;
            if( sp.TryGetService( out kv ) )
            {
                if( !kv.IsValidSelfSignedKey( key ) )
                {
                    if( ShowValidationStatus )
                    {
                        Common.Log.CreateWarning().WithEventCode( this, "ValidateSelfSigned" )
                            .WithHeader( "root key {0} is not trusted by [{1}].", key.ID.ToBase32(), sp )
                            .Submit();
                    }

                    throw new SecurityProtocolException( "self-signed key " + key.ID.ToBase32() + " is not trusted." );
                }
            }
            else
            {
                if( ShowValidationStatus )
                {
                    Common.Log.CreateWarning().WithEventCode( this, "ValidateSelfSigned" )
                        .WithHeader( "TODO: root key {0} was not validated by [{1}], interface is not provided.", key.ID.ToBase32(), sp )
                        .Submit();
                }
            }

            return key;
        }

        

        void ValidateAcceptKey( IServiceProvider sp, ImplicitCertificate entry, Key privatekey )
        {
            // Runs a full Validate, which may change the state and throws on any validation issue
            // before the key checks below run.
            Key[] chain = Validate( sp );
            Key headkey = chain.Last();

            if( privatekey == null )
            {
                throw new ArgumentException( "E3312-02: ECIC private key required for certificate accept." );
            }

            // A nonzero comparison means the supplied key does not have the leaf key's ID.
            if( new ByteArrayComparer().Compare( headkey.ID, privatekey.ID ) != 0 )
            {
                throw new ArgumentException( "E3312-03: ECIC invalid key specified for accept." );
            }

            // A key with the right ID but no private part is rejected before AcceptCertificate is
            // reached.
            if( !privatekey.HasPrivate )
            {
                throw new ArgumentException( "E3312-04: ECIC key specified for accept no private." );
            }
        }

        void ValidationCompleted( Key[] keys, IServiceProvider sp )
        {
            // Stored without copying, so GetChainKeys hands out this same array.
            _keys = keys;
        }

        Key ValidateKeyAvailable()
        {
            // Among the states here only CertificateValidated is PublicKeyAvailable. It is entered
            // only after a nonempty chain was validated, so _keys has a last element.
            if( State is PublicKeyAvailable )
            {
                return _keys.Last();
            }

            throw new InvalidOperationException( "E2356-12: ECIC certificate public key is not available in state [" + State + "]." );
        }

        /// <summary>
        /// Encode the binding data for a single implicit certificate entry.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="signers"></param>
        /// <returns></returns>
        byte[] EncodeBindingData( ImplicitCertificate entry, ConstraintSigners signers )
        {
            // A LegacyFormatConstraint switches to a fixed two-field encoding that ignores the
            // signers argument.
            var legacy = entry.Constraints.OfType<LegacyFormatConstraint>();

            if( legacy.Any() )
            {
                global::Serialization.BER.BERWriter bw = new global::Serialization.BER.BERWriter();

                if( legacy.Count() > 1 )
                {
                    throw new ArgumentException( "E2438-16: only one [LegacyFormatConstraint] is allowed." );
                }

                // Any second constraint of any kind is rejected, so the legacy path always encodes
                // an entry that has exactly one constraint.
                if( entry.Constraints.Count > 1 )
                {
                    throw new ArgumentException( "E2438-17: the [LegacyFormatConstraint] must be the only constraint." );
                }

                // Produces SEQUENCE { UTF8String UPN, OctetString Gamma }, with neither
                // constraints nor Accept written.
                bw.WriteStartElement( global::Serialization.BER.UniversalTags.SEQUENCE );
                {
                    bw.WriteNode( global::Serialization.BER.BERNode.CreateUTF8String( entry.UPN ) );
                    bw.WriteNode( global::Serialization.BER.BERNode.CreateOctetString( entry.Gamma ) );
                }
                bw.WriteEndElement();

                return bw.DocumentNode.GetOuterBytes();
            }
            else
            {
                // Serializes a fresh ImplicitCertificate that holds only UPN, Gamma and the
                // constraints whose Signers share a flag with signers. Accept is never copied, and
                // issuer and acceptor bytes can differ.
                return new ECICBindingDataSerializer().EncodeBindingData( entry, signers );
            }
        }

        void SetState( CertificateState snew )
        {
            // No transition check is done here; each caller tests the current state before calling
            // this.
            _state = snew;
        }

        void ClearParentAcceptEntries()
        {
            // last accept is maintained
            for( int i = 0; (i+1) < _chain.Count; i++ )
            {
                // Stops one short of the end. For example, with 3 entries it clears indices 0 and
                // 1 and keeps the leaf's Accept.
                _chain[i].Accept = null;
            }
        }

        void TriggerValidationEvent( ECICValidationEventArgs e )
        {
            if( this.Validation != null )
            {
                // Handlers run synchronously, and an exception thrown in one propagates out
                // through Validate.
                this.Validation( this, e );
            }
        }

        #region ICertificate interface

        public string CertHashString
        {
            get
            {
                // The same key ID as KeyID, but hex-encoded. It throws unless the public key is
                // available.
                return ValidateKeyAvailable().ID.ToHex();
            }
        }

        public object NativeObject
        {
            get
            {
                // Always null.
                return null;
            }
        }

        #endregion

        public byte[] GetBytes()
        {
            // Returns the same bytes as GetEncodedCertificate, a serialized CertificateBody.
            return GetEncodedCertificate();
        }

        /// <summary>
        /// A new instance on each read, of the same method type that GetBody writes into the
        /// encoded body.
        /// </summary>
        public object Kind => new EcicP256Sha256CertificateMethod();
    }
}
