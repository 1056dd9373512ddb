using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Security.ECAP.Elements;
using Security.ECAP.Implementation;
using Security.ECAP.Messages;
using Security.ECAP.States;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.Principals;

namespace Security.ECAP {
    /// <summary>
    /// Common part of the ECAP roles: messages are built from elements, the elements after the
    /// key exchange travel protected under the shared secret, and each side signs the client key,
    /// its elements and the server key, chained to the peer's signature.
    /// </summary>
    internal abstract class ECAProtocolBase : ECAProtocol0Z, IECAProtocolTerminal {
        /// <summary>
        /// Credential statuses that still offer the credential methods.
        /// </summary>
        const Int32 MaximumRetries = 3;

        static readonly ECAPBERSerializer _serializer = new ECAPBERSerializer();

        readonly IServiceProvider _sp;
        readonly List<Object> _validated = new List<Object>();
        Int64 _sequenceinput;
        Int64 _sequenceoutput;
        Int32 _retries;

        /// <summary>
        /// A message made outside Process, handed out by the next Start.
        /// </summary>
        protected Object _queuedresponse;

        protected ECAProtocolBase(IServiceProvider principal, ProtocolState initialstate) : base(initialstate) {
            _sp = principal ?? throw new ArgumentNullException(nameof(principal));
            Tweak = ECAProtocolSettings.AuthenticationProtectionTweak;
        }

        protected override IServiceProvider SP => _sp;

        public override Object Identifier => ToString();

        public override ISecurityPrincipal Local => _sp as ISecurityPrincipal ?? _sp.GetService<ISecurityPrincipal>();

        public override ISecurityPrincipal Remote => _remote;
        ISecurityPrincipal _remote;

        public override Key R1 { get; protected set; }

        public override Key R2 { get; protected set; }

        public override Key Secret { get; protected set; }

        public override Byte[] Tweak { get; set; }

        protected override Int64 SequenceInput => _sequenceinput;

        protected override Int64 SequenceOutput => _sequenceoutput;

        /// <summary>
        /// The elements of the last validated message, protected content unpacked in place.
        /// </summary>
        protected IEnumerable<Object> ValidatedElements => _validated;

        public override SecurityProtocolDisposition Disposition {
            get {
                var state = State;
                if(state is Initial) return SecurityProtocolDisposition.initial;
                if(state is Ready) return SecurityProtocolDisposition.ready;
                if(state is Failure) return SecurityProtocolDisposition.error;
                if(state is CanSetPassword) return SecurityProtocolDisposition.password;
                if(state is CanSetActivationCode) return SecurityProtocolDisposition.activation;
                if(state is Pending) return SecurityProtocolDisposition.pending;
                return SecurityProtocolDisposition.unspecified;
            }
        }

        protected T GetService<T>() {
            return _sp.GetService<T>();
        }

        public override Object Start() {
            var m = _queuedresponse ?? StartOverride();
            _queuedresponse = null;
            if(m != null) TraceSend(m);
            return m;
        }

        protected virtual Object StartOverride() {
            throw new InvalidOperationException("E3507-23: ECAP instance ["+this+"] cannot start in state ["+State+"].");
        }

        public override Object Process(Object m) {
            if(m == null) throw new ArgumentNullException(nameof(m));
            TraceReceive(m);
            try {
                var r = ProcessOverride(m);
                if(r != null) TraceSend(r);
                return r;
            }
            catch {
                SetState(new Failure());
                throw;
            }
        }

        /// <summary>
        /// Reached when no role handles the message: an error from the peer ends the exchange.
        /// </summary>
        protected virtual Object ProcessOverride(Object m) {
            if(m is Error error) {
                Validate(error.Elements);
                throw new SecurityProtocolException("ECAP peer reported an error: "+ValidatedElements.ToSeparatorList()+".");
            }

            throw new SecurityProtocolException("ECAP message ["+m.GetType().Name+"] was unexpected in state ["+State+"].");
        }

        /// <summary>
        /// Results by member name: Secret, Local, Remote and the role's own properties.
        /// </summary>
        public override Object GetResult(String key) {
            var m = GetType().GetDataMembers().FirstOrDefault(_ => _.Name == key);
            if(m == null) throw new ArgumentException("E3231-16: ECAP instance ["+GetType().Name+"] has no result "+key.Quote()+".");
            return m.GetValue(this);
        }

        protected SequenceElement CreateSequence() {
            return new SequenceElement { Number = _sequenceoutput++ };
        }

        protected Boolean ShouldAllowRetry() {
            return _retries++ < MaximumRetries;
        }

        protected ProtectedElement ProtectElements(IEnumerable<Object> elements) {
            var collection = new ElementCollection();
            collection.Elements.AddRange(elements);
            return new ProtectedElement {
                EncipheredContent = Protection.Protect(_serializer.Serialize(collection))
            };
        }

        /// <summary>
        /// A message of the given type whose elements follow a fresh sequence element, all
        /// protected.
        /// </summary>
        protected Message Construct(Type type, params Object[] elements) {
            var m = (Message)Activator.CreateInstance(type);
            m.Elements.Add(ProtectElements(new Object[] { CreateSequence() }.Concat(elements)));
            return m;
        }

        protected Object CreateError(SecurityReason reason) {
            var m = Construct(typeof(Error), reason);
            SetState(new Failure());
            return m;
        }

        /// <summary>
        /// The bytes a signature covers: the client key, the elements and the server key, and the
        /// peer's signature that this one answers.
        /// </summary>
        static Byte[] SignedContent(Key r1, IEnumerable<Object> elements, Key r2, Byte[] previous) {
            var ms = new MemoryStream();
            ms.Write(r1.RawData, 0, r1.RawData.Length);
            foreach(var e in elements) {
                var b = _serializer.Serialize(e);
                ms.Write(b, 0, b.Length);
            }
            ms.Write(r2.RawData, 0, r2.RawData.Length);
            if(previous != null)
                ms.Write(previous, 0, previous.Length);
            return ms.ToArray();
        }

        protected Byte[] SignElements(Key r1, IEnumerable<Object> elements, Key r2, Byte[] previous) {
            return GetService<IPrincipalSigner>().CalculateDSASignature(SignedContent(r1, elements, r2, previous));
        }

        /// <summary>
        /// Unpacks and checks the elements of a message into ValidatedElements: protected content
        /// is deciphered, sequence numbers must follow each other, a certificate becomes the
        /// remote principal where the state accepts one, and a signature must be the remote's
        /// over the elements before it. Returns the signature that was checked.
        /// </summary>
        protected Byte[] Validate(IEnumerable<Object> elements, Byte[] previous = null) {
            _validated.Clear();
            Byte[] signature = null;
            var signed = new List<Object>();

            foreach(var e in Unpack(elements)) {
                if(State is NoItemsAfter)
                    throw new SecurityProtocolException("ECAP element ["+e.GetType().Name+"] follows the signature.");

                if(e is SequenceElement sequence) {
                    if(sequence.Number != _sequenceinput)
                        throw new SecurityProtocolException("ECAP sequence "+sequence.Number+" was unexpected, expected "+_sequenceinput+".");
                    _sequenceinput++;
                }
                else if(e is ProtectionSelectorElement selector) {
                    ProcessProtectionSelector(selector);
                    _validated.Add(e);
                    continue;
                }
                else if(e is CertificateElement certificate) {
                    if(State is AcceptCertificate) {
                        _remote = GetService<IPrincipalCertificates>().LoadCertificate(certificate.EncodedCertificate, this);
                        SetState(IsClient ? (ProtocolState)new ClientPeerSet() : new ServerPeerSet());
                    }
                    else if(!(State is AllowCertificate))
                        throw new SecurityProtocolException("ECAP certificate was unexpected in state ["+State+"].");
                }
                else if(e is ImplicitSignature s) {
                    if(_remote == null)
                        throw new SecurityProtocolException("ECAP signature arrived before the peer certificate.");
                    if(!_remote.GetService<IPrincipalSigner>().VerifyDSASignature(SignedContent(R1, signed, R2, previous), s.RawData))
                        throw new SecuritySignatureException("ECAP signature of ["+_remote.Name+"] is invalid.");
                    signature = s.RawData;
                    SetState(IsClient ? (ProtocolState)new ClientPeerChallengeOK() : new ServerPeerResponseOK());
                    continue;
                }

                signed.Add(e);
                _validated.Add(e);
            }

            return signature;
        }

        IEnumerable<Object> Unpack(IEnumerable<Object> elements) {
            foreach(var e in elements) {
                if(e is ProtectedElement p) {
                    var collection = (ElementCollection)_serializer.Deserialize(Protection.UnProtect(p.EncipheredContent));
                    foreach(var i in Unpack(collection.Elements))
                        yield return i;
                }
                else
                    yield return e;
            }
        }
    }
}
