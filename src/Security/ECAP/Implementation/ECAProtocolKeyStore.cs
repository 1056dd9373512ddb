/*
 * Connects the protocol to key-store services from the service provider. It creates and loads
 * ephemeral keys, computes the shared secret, and lazily builds the protection from Secret,
 * ProtectionSelector and Tweak. Each key created, loaded or computed through these helpers is
 * recorded, and Dispose deletes the recorded keys from the store. ECAProtocol0Z adds nothing to
 * this level.
 */
using System;
using System.Collections.Generic;
using Common;
using Security.ECAP.Elements;
using Security.ECAP.States;
using Security.Interfaces;
using Security.Interfaces.KeyStores;

namespace Security.ECAP.Implementation {
    // Abstract Level 04
    internal abstract class ECAProtocol04KeyStore:ECAProtocol03Protection {
        readonly Lazy<IKeyStore> _store;
        /// <summary>
        /// Built on the first read of Protection, so Secret and the selector must already be set by
        /// then; later changes to them are not seen.
        /// </summary>
        readonly Lazy<ISecurityProtocolProtection> _protection;
        /// <summary>
        /// Keys to delete at dispose; access is guarded by locking the list itself.
        /// </summary>
        readonly List<Key> _tobediscarded;

        protected IKeyStore Store {
            get { return _store.Value; }
        }

        protected IKeyStoreSecret KeyStoreSecret {
            get { return SP.GetService<IKeyStoreSecret>(); }
        }

        protected IKeyStoreLoad KeyStoreLoad {
            get { return SP.GetService<IKeyStoreLoad>(); }
        }

        protected override ISecurityProtocolProtection Protection {
            get { return _protection.Value; }
        }

        protected ECAProtocol04KeyStore(ProtocolState initialstate):base(initialstate) {
            _store=new Lazy<IKeyStore>(() => SP.GetService<IKeyStore>());
            _protection=new Lazy<ISecurityProtocolProtection>(CreateProtection);
            _tobediscarded=new List<Key>();
        }

        /// <summary>
        /// Snapshots and clears the list under the lock, then deletes outside it. An
        /// ObjectDisposedException from the store stops deletion of the remaining keys and logs a
        /// forwarded message instead of propagating.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            base.Dispose(disposing);

            Key[] tobedeleted;

            lock(_tobediscarded) {
                tobedeleted=_tobediscarded.ToArray();
                _tobediscarded.Clear();
            }

            try {
                foreach(var i in tobedeleted)
                    KeyStoreLoad.Delete(i);

            }
            catch(ObjectDisposedException) {
                Log.Forward("R3561-07: ECAP protocol ["+this+"] could not discard all security keys.");
            }
        }

        /// <summary>
        /// Returns its argument unchanged, so it can wrap a key-producing call inline.
        /// </summary>
        protected Key CaptureToDiscard(Key key) {
            lock(_tobediscarded)
                _tobediscarded.Add(key);

            return key;
        }

        protected Key CreateEphemeral() {
            Trace("create emphemeral ...");
            return CaptureToDiscard(KeyStoreSecret.CreateEphemeral());
        }

        protected Key LoadKey(PublicKeyElement e) {
            Trace("load key ...");
            return CaptureToDiscard(KeyStoreLoad.LoadKey(e.RawData));
        }

        /// <summary>
        /// Only AcceptSecret states may compute the secret. Argument order depends on the side:
        /// ServerStarted and AuthorityProcessFirstRequest pass R2 first, while ClientStarted passes
        /// R1 first.
        /// </summary>
        protected void CalculateSharedSecret() {
            if(State is AcceptSecret) {
                Key m;

                if(State is ServerStarted || State is AuthorityProcessFirstRequest)
                    m=KeyStoreSecret.CalculateSecret(R2,R1);
                else if(State is ClientStarted)
                    m=KeyStoreSecret.CalculateSecret(R1,R2);
                else
                    throw new InvalidOperationException("R3224-20: ECAP was unable to calculate secret in state ["+State+"].");

                Trace("secret "+m.ID.ToBase32()+" computed.");
                Secret=CaptureToDiscard(m);
            }
            else {
                throw new InvalidOperationException("E3231-14: ECAP state ["+State+"] does not allow shared-secret computation.");
            }
        }

        ISecurityProtocolProtection CreateProtection() {
            return new ProtectionFactory(SP).CreateProtocolProtection(Secret,ProtectionSelector,Tweak);
        }
    }

    // Abstract Level Z
    internal abstract class ECAProtocol0Z:ECAProtocol04KeyStore {
        protected ECAProtocol0Z(ProtocolState initialstate):base(initialstate) {
        }
    }
}
