/*
 * Builds, issues, receives, accepts, loads and validates ECIC certificates held as a chain of
 * ImplicitCertificate entries, root first and subject last. ECICertificate2 is driven by a state
 * object that each public operation checks and replaces, so calls must follow a lifecycle: entries
 * are added or issued, an issuance is received, the subject accepts with its private key, and
 * Validate walks the chain to derive one key per entry. Every signature covers bytes built by
 * EncodeBindingData. Legacy entries become a BER SEQUENCE of UPN and Gamma. Other entries become a
 * copy serialized by ECICBindingDataSerializer that holds only the constraints for the wanted
 * signers. The cryptography itself comes from the IECIC service and the key stores found through
 * the IServiceProvider passed in.
 */
using Common;
using Common.Tokenization;
using Security.Diagnostics;
using Security.ECIC.Elements;
using Security.ECIC.State;
using Security.Exceptions;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Interfaces.KeyStores;
using Security.Methods;
using Security.Methods.Signature;
using Security.Serialization;
using Serialization;
using Serialization.BER;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Security.ECIC
{
/// <summary>
/// This is the network serializer for the @ECI contained in certificates and other ECI structures.
/// </summary>
internal class ECICBERSerializer: BERSerializer, ISecurityProtocolSerializer {
    /// <summary>
    /// Built once from ECICNetworkTypeSet and shared by every serializer instance, so all of them
    /// know the same set of BER types.
    /// </summary>
    static BERSerializationTypeCollection _types =
        new BERSerializationTypeCollection(new ECICNetworkTypeSet());

    public ECICBERSerializer(): base(_types) { }
}

///<summary>
/// The signed data entries ...
///</summary>
public class ECICBindingDataSerializer {

    /// <summary>
    /// Settable, so another ISecurityProtocolSerializer can replace the ECICBERSerializer the
    /// constructor puts here before EncodeBindingData runs.
    /// </summary>
    public ISecurityProtocolSerializer Serializer { get; set; }

    public ECICBindingDataSerializer() {
        Serializer = new ECICBERSerializer();
    }


    /// <summary>
    /// Serializes a reduced copy rather than the entry itself, so the Accept field and the
    /// constraints of other signers never enter the signed bytes.
    /// </summary>
    public byte[] EncodeBindingData(ImplicitCertificate entry, ConstraintSigners signers) => 
        Serializer.Serialize(CloneToBeSigned(entry, signers));

    /// <summary>
    /// This is the normal content which is signed if only the basic issuance is considered.
    /// </summary>
    ImplicitCertificate CloneToBeSigned(ImplicitCertificate entry, ConstraintSigners signers)
    {
        // A fresh entry leaves Accept null, so an accept signature never covers itself and the
        // same bytes result before and after Accept is set.
        var target         = new ImplicitCertificate();

        target.UPN         = entry.UPN;
        target.Gamma       = entry.Gamma;

        // Keeps matching constraints in their original order; an entry with none matching is
        // encoded with an empty list.
        target.Constraints.AddRange(from c in entry.Constraints where IsSignedBy(c, signers) select c);


        return target;
    }

    /// <summary>
    /// Flag test: a constraint counts when its Signers share any bit with the requested signers.
    /// </summary>
    bool IsSignedBy(Constraint c, ConstraintSigners signers) => (c.Signers & signers) != 0;
}

internal class ECICertificate2: IECICertificateTemplate, IECICertificate, ICertificateOne, ICertificate, IServiceProvider,
                                ICertificateKey, ICertificateValidation, ICertificateChain
{
    /// <summary>
    /// Root at index 0, subject certificate at the end; UPN, IsSelfSigned, Accept and Validate all
    /// rely on this order.
    /// </summary>
    List<ImplicitCertificate> _chain = new List<ImplicitCertificate>();
    /// <summary>
    /// Replaced only through SetState; public operations check its type before acting.
    /// </summary>
    CertificateState          _state;
    /// <summary>
    /// Per-entry keys from the last completed validation, set only by ValidationCompleted and null
    /// until then.
    /// </summary>
    Key[]                     _keys;

    public ECICertificate2() {
        
        // Both properties point to one serializer instance.
        Serializer = BindingDataSerializer = new ECICBERSerializer();


        // A new certificate starts in CertificateInitial, the only state Load accepts.
        SetState(new CertificateInitial());
    }

    CertificateState State => _state;

    #region [ConfigProperties] _________________________________________________

    public bool ShowValidationStatus 
        => ClassTrace.IsTraceEnabled(typeof(ValidationStatusTraceFlag));

    public bool ShowWarnings
        => ClassTrace.IsTraceEnabled(typeof(EcicCertificateWarningsTraceFlag));

    #endregion


    #region [Debugging]: _________________________________________________________________

    [Conditional("VERBOSE")]
    void Trace(string format, params object[] args) => Log.Debug("[ECICertificate2] " + format, args);
    void Warning(string message) => Log.CreateWarning().WithHeader(message).Submit();

    #endregion
    #region [IECICertificateExtended]: ___________________________________________________________

    public object Algorithm => new ECICSignatureMethod();
    protected ISecurityProtocolSerializer     Serializer { get; set; }
    protected ISecurityProtocolSerializer     BindingDataSerializer { get; set; }

    public IEnumerable<ImplicitCertificate> Chain => _chain;

    public int                ChainLength => _chain.Count;

    /// <summary>
    /// Name of the subject entry; Last throws on an empty chain.
    /// </summary>
    public string UPN         => _chain.Last().UPN;

    public bool   IsValid     =>  Disposition == CertificateDisposition.ready;

    /// <summary>
    /// Maps the state to a disposition: CertificateReady gives ready, CertificateAcceptPending
    /// gives accept, and any other state logs a warning and gives unspecified.
    /// </summary>
    public CertificateDisposition Disposition {
        get {
            if (State is CertificateReady) {
                return CertificateDisposition.ready;
            } else if (State is CertificateAcceptPending) {
                return CertificateDisposition.accept;
            } else {
                Log.Warning($"W2438-18: certificate state {State} -> disposition unspecified.");
                return CertificateDisposition.unspecified;
            }
        }
    }

    /// <summary>
    /// Key results need a state that is PublicKeyAvailable, and return the last of the stored chain
    /// keys.
    /// </summary>
    public Key    GetKey() => ValidateKeyAvailable();

    public string KeyID =>  ValidateKeyAvailable().ID.ToBase32();

    /// <summary>
    /// One entry means the root is also the subject, and Validate then takes the self-signed path.
    /// </summary>
    public bool   IsSelfSigned
        => _chain.Count == 1;

    /// <summary>
    /// Wraps the chain in a CertificateBody, the same shape Load expects back.
    /// </summary>
    public byte[]      GetEncodedCertificate() => Serializer.Serialize(GetBody());

    public object      GetBody() => new CertificateBody() {
        Method = new EcicP256Sha256CertificateMethod(),
        Chain  = Chain.ToList(),
    };

    public string      QualifiedName => UPN + "/" + KeyID;

    public object      Kind => new EcicP256Sha256CertificateMethod();

    public Key[]       GetChainKeys() {
        ValidateKeyAvailable();
        return _keys;
    }

    public event ValidationEventHandler Validation;


    /// <summary>
    /// Derives one key per chain entry. The root key is loaded from its Gamma and checked against a
    /// trust provider. Each later key comes from IECIC.LoadCertificate using the parent's key, the
    /// entry's Gamma and its issuer binding data. For a three-entry chain, keys[0] comes from the
    /// root, keys[1] from keys[0] and keys[2] from keys[1]. Accept signatures and constraints are
    /// checked per entry, and only an accept on the last entry completes validation.
    /// </summary>
    public Key[]      Validate(IServiceProvider sp) {
        bool handled = false;

        var come     = sp.GetService<IECIC>();
        var keys     = new Key[_chain.Count];


        // iterate chain validation from root down to the subject certificate.
        for (int ix = 0; ix < _chain.Count; ix++) {
            var   entry = _chain[ix];
            bool  last  = ix + 1 == _chain.Count;

            // Overwritten on each pass, so after the loop it holds only whether the last entry
            // carries an accept signature.
            handled = last && entry.Accept != null;

            // if it is not the last one, and we have an accept entry, do notify because this is 
            // typically not needed.
            if (!last && entry.Accept != null) {
                if (ClassTrace.IsTraceEnabled(typeof(SpuriousCertificateAcceptTraceFlag))) {
                    Log.Warning("spurious accept entry on level {0}, not needed.", ix);
                }
            }

            ///
            /// validate signatures, etc.
            ///
            if (ix == 0) {
                if (_chain.Count == 1) {
                    keys[ix] = ValidateSelfSigned(sp, entry);
                } else {
                    keys[ix] = ValidateRootEntry(sp, entry);
                }

            } else {
                // Binding data is built with Issuer signers, the same way Issue and
                // ReceiveCertificate build it, so the derived key matches the issued one.
                keys[ix] = come.LoadCertificate(keys[ix - 1], entry.Gamma,
                            EncodeBindingData(entry, ConstraintSigners.Issuer));

            } // second .. to last.

              ///
              /// validate handled, accept
              ///
            if (entry.Accept != null) {
                // Verified against the key just derived for this entry; a bad signature moves the
                // state to CertificateAcceptSignatureInvalid before throwing.
                ValidateAcceptEntry(come, keys[ix], entry);
            }

            ///
            /// validate all constraints per entry, this will raise events.
            ///
            ValidateConstraints(come, keys[ix], entry);

        } // all entries in chain.

        // With a final accept, the keys are stored and the state becomes CertificateValidated.
        // Otherwise the certificate is left waiting for acceptance, and any state other than
        // CertificateAcceptPending or CertificateReceived also logs a warning.
        if (handled) {
            ValidationCompleted(keys, sp);
            SetState(new CertificateValidated());
        } else {
            if (this.State is CertificateAcceptPending) {
            } else if (this.State is CertificateReceived) {
                SetState(new CertificateAcceptPending());
            } else {
                Log.Warning($"certificate has no final accept in state [{State}], make pending.");
                SetState(new CertificateAcceptPending());
            } // state selection.
        }


        // Keys are returned even when validation is not completed, but they are stored for GetKey
        // only in the handled case.
        return keys;
    }


    /// <summary>
    /// Allowed only in a CanAddChainEntry state. An entry added during issuance moves the state to
    /// CertificateIssued; any other addition moves it to CertificateAcceptPending.
    /// </summary>
    public void      AddChainEntry(ImplicitCertificate entry) {
        if (State is CanAddChainEntry) {
            _chain.Add(entry);
            if (State is CertificateIssueing) {
                SetState(new CertificateIssued());
            } else {
                SetState(new CertificateAcceptPending());
            }
        } else {
            throw new SecurityProtocolException($"U3506-20: unable to add entry in state {State}.");
        }
    }

    /// <summary>
    /// Builds the subject entry from the name, the Gamma key from BeginCertificate and optional
    /// constraints. It signs the entry's issuer binding data through IECIC with the CA key, returns
    /// that result in s and appends the entry to this chain.
    /// </summary>
    public void      Issue(IServiceProvider sp, string sn, Key cckey, IEnumerable<Constraint> cns, Key cakey, out byte[] s)
    {
        if (!(State is CanIssueCertificate))
            throw new SecurityProtocolException("U3506-21: unabled to [Issue] in state [" + State.GetType().Name + "].");

        // Set before AddChainEntry so that it moves the state to CertificateIssued instead of
        // CertificateAcceptPending.
        SetState(new CertificateIssueing());

        var cv             = sp.GetService<IECIC>();

        cv.BeginCertificate(cckey, out Key G,  out Key cc);

        var entryToBeSigned     = new ImplicitCertificate();
        entryToBeSigned.UPN     = sn;
        entryToBeSigned.Gamma   = G.RawData;

        // A null constraint list gives an entry with no constraints.
        if (cns != null) {
            entryToBeSigned.Constraints.AddRange(cns);
        }

        byte[] cm               = EncodeBindingData(entryToBeSigned, ConstraintSigners.Issuer);

        s                       = cv.IssueCertificate(cm, cc, cakey);

        // the same entry is added to the chain on both sides
        AddChainEntry(entryToBeSigned);
    }


    /// <summary>
    /// Needs at least two entries: a parent, and the entry of this issuance at the end. The issuer
    /// binding data of that last entry is rebuilt and passed with s to IECIC.ReceiveCertificate,
    /// whose key is returned. The state becomes CertificateReceived, which Validate turns into
    /// CertificateAcceptPending while no accept exists.
    /// </summary>
    public Key ReceiveCertificate(IServiceProvider sp, Key cckey, byte[] s) {   // note: cckey == key used to issue. 

        if (_chain.Count < 2)
            throw new Exception("cannot receive chain now.");

        // the last chain entry is the where we add the certificate of this issuance (receive 
        // is after the issuance) so we validate that the chain is actually building up.

        var target             = _chain.Last();
        var cv                 = sp.GetService<IECIC>();

        var cm                 = EncodeBindingData(target, ConstraintSigners.Issuer);

        var key                = cv.ReceiveCertificate(cm, cckey, s);

        SetState(new CertificateReceived());

        return key;
    }

    /// <summary>
    /// Signs the acceptor binding data of the last entry with the private key. This happens after
    /// ValidateAcceptKey has run a full Validate and matched the derived subject key. For longer
    /// chains, parent accept entries are then cleared so only the subject carries one; the state
    /// ends as CertificateAccepted.
    /// </summary>
    public ICertificate Accept(IServiceProvider sp, Key privatekey) {

        var cv       = sp.GetService<IECIC>();


        if (State is CanAcceptCertificate) {
            // we need to create and fill in the accept signature.
            var         entryToBeSigned = _chain.Last();
            // Encoded before ValidateAcceptKey runs. Accept is not part of these bytes, so the
            // value stays usable once the signature is stored.
            byte[] cm               = EncodeBindingData(entryToBeSigned, ConstraintSigners.Acceptor);

            if (_chain.Count == 1) {
                // For one entry, a null key is rejected inside ValidateAcceptKey after the chain
                // has been validated; the longer path checks for null first.
                ValidateAcceptKey(sp, entryToBeSigned, privatekey);
                entryToBeSigned.Accept      = cv.AcceptCertificate(cm, privatekey);
            } else {
                if (privatekey == null) {
                    throw new ArgumentNullException("private key required for accept.");
                }
                ValidateAcceptKey(sp, entryToBeSigned, privatekey);

                entryToBeSigned.Accept      = cv.AcceptCertificate(cm, privatekey);

                ClearParentAcceptEntries();
            }
              
            SetState(new CertificateAccepted());
            return this;

        } else {
            throw new SecurityProtocolException($"unable to accept in state {State}.");
        }
    }

    /// <summary>
    /// Only the ISecurityCertificate (this class) interface is supplied if a call is done
    /// to [GetService]..
    /// </summary>
    public object GetService(Type stype)
    {
        // Returns this for any interface or base type the class has, such as ICertificateKey or
        // ICertificateValidation, and null for anything else.
        if (stype.IsAssignableFrom(this.GetType()))
            return this;

        return null;
    }

    #endregion
    #region [IECICertificateEncoder]: ____________________________________________________________

    /// <summary>
    /// Allowed only once, from CertificateInitial. Deserialized entries are appended to the chain
    /// and the state becomes CertificateLoaded. If deserialization throws or yields something other
    /// than a CertificateBody, the state stays CertificateLoading and Load cannot run again.
    /// </summary>
    public void Load(byte[] bytes) {
        if (State is CertificateInitial) {
            SetState(new CertificateLoading());

            object cert = Serializer.Deserialize(bytes); 

            if (cert is CertificateBody body) {
                _chain.AddRange(body.Chain);
                SetState(new CertificateLoaded());
            } else {
                throw new ArgumentException("E3506-22: certificate is not a [CertificateBody].");
            }
        } else {
            throw new InvalidOperationException("E3506-23: cannot load in current state.");
        } // state
    }

    #endregion

    #region [Validation]: ________________________________________________________________

    /// <summary>
    /// Loads the root key from its Gamma. When the service provider offers an
    /// ICertificateRootTrustProvider, a key it rejects throws CertificateTrustException. Without
    /// that provider the key is accepted, and a warning is logged only if ShowValidationStatus is
    /// set.
    /// </summary>
    Key ValidateRootEntry(IServiceProvider sp, ImplicitCertificate entry)
    {
        var certificateKey    = sp.GetService<IKeyStoreLoad>().LoadKey(entry.Gamma);

        //
        //  The trust package can validate root key
        //
        if (sp.TryGetService<ICertificateRootTrustProvider>(out var store)) {

            if (!store.IsValidRootKey(certificateKey)) {
                string msg = $"W5254-24: root key {certificateKey.ID.ToBase32()} is not trusted by [{sp}].";

                if (ShowValidationStatus) {
                    Log.CreateWarning().WithEventCode(this, nameof(ValidateRootEntry))
                        .WithHeader(msg).WithFormattedData(certificateKey).Submit();
                }

                throw new CertificateTrustException(msg);

            } else {
                // the root key was provided by a trusted key store.
            } 

        } else {
            if (ShowValidationStatus) {
                Log.CreateWarning().WithEventCode(this, nameof(ValidateRootEntry))
                    .WithHeader($"W5254-25: root key {certificateKey.ID.ToBase32()} was not validated by [{sp}].").Submit();
            }
        } // verification depending on root is trusted

        return certificateKey;
    }


    /// <summary>
    /// Same pattern as ValidateRootEntry, but the trust provider is asked through
    /// IsValidSelfSignedKey.
    /// </summary>
    Key ValidateSelfSigned(IServiceProvider sp, ImplicitCertificate entry)
    {
        var certificateKey    = sp.GetService<IKeyStoreLoad>().LoadKey(entry.Gamma);

        if (sp.TryGetService<ICertificateRootTrustProvider>(out var store)) {
            if (!store.IsValidSelfSignedKey(certificateKey)) {
                if (ShowValidationStatus) {
                    Log.CreateWarning().WithEventCode(this, nameof(ValidateSelfSigned))
                        .WithHeader("root key {0} is not trusted by [{1}].", certificateKey.ID.ToBase32(), sp)
                        .Submit();
                }
                throw new CertificateTrustException($"root key {certificateKey.ID.ToBase32()} is not trusted by [{sp}].");
            }

        } else {
            if (ShowValidationStatus) {
                Log.CreateWarning().WithEventCode(this, nameof(ValidateSelfSigned))
                    .WithHeader("TODO: root key {0} was not validated by [{1}], interface is not provided.", certificateKey.ID.ToBase32(), sp)   
                    .Submit();
            }
        }

        return certificateKey;
    }

    void ValidateAcceptEntry(IECIC cm, Key key, ImplicitCertificate entry)
    {
        // Rebuilt with Acceptor signers, matching the bytes Accept signed.
        byte[] tbs = EncodeBindingData(entry, ConstraintSigners.Acceptor);

        if (!cm.VerifySignature(tbs, key, entry.Accept)) {
            SetState(new CertificateAcceptSignatureInvalid());
            throw new SecurityProtocolException("accept signature is invalid.");
        }
    }

    /// <summary>
    /// Raises Validation first. A handler that sets Handled may reject the entry, which throws, or
    /// replace the constraint list that is then checked. Class constraints must name device or
    /// primary, and a LegacyFormatConstraint must be the only constraint. Types without a check
    /// only produce a warning when ShowWarnings is set.
    /// </summary>
    void ValidateConstraints(IECIC come, Key key, ImplicitCertificate entry)
    {
        var e = new ECICValidationEventArgs();

        e.Code        = ValidationEventCode.Valid;
        e.Key         = key;
        e.Constraints = entry.Constraints;

        TriggerValidationEvent(e);

        IEnumerable<Constraint> cns;

        if (e.Handled) {
            if (e.Reject)
                throw new SecurityProtocolException("handler rejected event " + e.Code + ".");

            cns = e.Constraints;

        } else {
            cns = entry.Constraints;
        }


        // we could remove from the constraints list those constraints we have validated, but
        // we probably need to remove side-effect constraints from common processing as well.
        foreach (var c in cns) {
            if (c is ValidityPeriodConstraint) {
                ValidateValidityPeriodConstraint((ValidityPeriodConstraint)c);

            } else if (c is LegacyFormatConstraint) {
                if (cns.Count() > 1) 
                    throw new Exception("E2198-02: constraint [LegacyFormatConstraint] must be the only constraint.");

            } else if (c is ServiceEndPointConstraint) {
                ValidateServiceEndPoint((ServiceEndPointConstraint)c);

            } else if (c is ClassConstraint) {
                ValidateClass((ClassConstraint)c);

            } else {
                if (ShowWarnings) {
                    Warning($"W2198-01: ECIC no method to validate [{c}].");
                }
            }

        } // foreach constraint.
    }

    void ValidateClass(ClassConstraint cn)
    {
        switch (cn.ClassIdentifier) {
        case nameof(ECICertificateClass.device) :
        case nameof(ECICertificateClass.primary):
            break;

        default: throw new ArgumentException("E2198-04: ECIC class " + cn.ClassIdentifier + " not supported.");
        } // switch class-identifer.
    }

    void ValidateServiceEndPoint(ServiceEndPointConstraint cn)
    {
        return;
    }

    void ValidateValidityPeriodConstraint(ValidityPeriodConstraint cn)
    {

    }

    /// <summary>
    /// Runs a full Validate, so the chain must already be valid up to the subject. The last derived
    /// key's ID must equal the private key's ID, and the key must hold private material.
    /// </summary>
    void ValidateAcceptKey(IServiceProvider sp, ImplicitCertificate entry, Key privatekey)
    {
        var keys = Validate(sp);
        var last = keys.Last();

        if (privatekey == null) {
            throw new ArgumentException("E3312-02: ECIC private key required for certificate accept.");
        }

        if (new ByteArrayComparer().Compare(last.ID, privatekey.ID) != 0) {
            throw new ArgumentException("E3312-03: ECIC invalid key specified for accept.");
        }

        if (!privatekey.HasPrivate) {
            throw new ArgumentException("E3312-04: ECIC key specified for accept no private.");
        }
    }


    /// <summary>
    /// Stores the keys that GetKey, KeyID, CertHashString and GetChainKeys later read.
    /// </summary>
    void ValidationCompleted(Key[] keys, IServiceProvider sp)
    {
        _keys              = keys;
    }

    #endregion

    #region [State]: _____________________________________________________________________________

    Key      ValidateKeyAvailable() {
        if (State is PublicKeyAvailable) return _keys.Last();
        throw new InvalidOperationException($"E2356-12: ECIC certificate public key is not available in state [{State}].");
    }

    #endregion

    /// <summary>
    /// Binding data encode
    /// </summary>
    byte[] EncodeBindingData(ImplicitCertificate entry, ConstraintSigners signers) {
        //-------------------------
        // we need to check if the to be encoded entry is a LegacyFormatEntry.
        var lcn = entry.Constraints.OfType<LegacyFormatConstraint>();

        // An entry with a LegacyFormatConstraint is encoded as a BER SEQUENCE of a UTF8String UPN
        // and an OctetString Gamma, and the signers argument plays no part there. Other entries go
        // through ECICBindingDataSerializer, which keeps only the constraints for the given
        // signers.
        if (lcn.Any()) {
            // Binding data is in a different fashion than a constraint.
            if (lcn.Count() > 1)
                throw new ArgumentException("E2438-16: only one [LegacyFormatConstraint] is allowed.");

            // With exactly one legacy constraint, any second constraint of another type fails
            // here.
            if (entry.Constraints.Count > 1)
                throw new ArgumentException("E2438-17: the [LegacyFormatConstraint] must be the only constraint.");

            // 
            // we are bound by the LegacyFormat constraint to encode
            // the data in a specific way.
            BERWriter writer = new BERWriter();

            writer.WriteStartElement(UniversalTags.SEQUENCE);

            writer.WriteNode(BERNode.CreateUTF8String(entry.UPN));
            writer.WriteNode(BERNode.CreateOctetString(entry.Gamma));

            writer.WriteEndElement();

            return writer.DocumentNode.GetOuterBytes();

        } else {
            return new ECICBindingDataSerializer().EncodeBindingData(entry, signers);
        }
    }


    void SetState(CertificateState snew) {
        _state = snew;
    }

    /// <summary>
    /// Only the last entry keeps its accept signature, so a later Validate does not report spurious
    /// parent accepts.
    /// </summary>
    void ClearParentAcceptEntries() { 
        // all chain entries, except the last one, will have its accept entry cleared,
        // because the receiver of the certificate (this one) is the carrying the accept
        // entry instead.

        for (int ix = 0; ix + 1 < _chain.Count; ix++) {
            _chain[ix].Accept = null;
        }
    }

    #region [ValidationEvent]: ___________________________________________________________

    /// <summary>
    /// With no subscriber the event args stay unhandled, and the entry's own constraints are
    /// checked.
    /// </summary>
    void TriggerValidationEvent(ECICValidationEventArgs e) {
        Validation?.Invoke(this, e);
    }

    #endregion


    #region [IKeymaterialExtended]: ______________________________________________________

    public string CertHashString =>  ValidateKeyAvailable().ID.ToHex();

    public object NativeObject  => null;

    public byte[]              GetBytes()
    {
        return GetEncodedCertificate();
    }
    #endregion
}

/// <summary>
/// Load returns a certificate already in CertificateLoaded; CreateNew returns one in
/// CertificateInitial, ready for entries or issuance.
/// </summary>
public class ECICertificateFactory {

    public IECICertificateTemplate Load(byte[] bytes) {
        var cert = new ECICertificate2();

        cert.Load(bytes);

        return cert;
    }

    public IECICertificateTemplate CreateNew() {
        return new ECICertificate2();
    }
}
}
