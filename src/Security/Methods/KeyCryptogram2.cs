/*
 * Holds one symmetric secret that is either created as a fresh ephemeral key or recovered from a
 * received cryptogram, and derives a session key from it. A private state moves from initial to
 * ready either through ExportCryptogram or Secret, which create the secret on demand, or through
 * ImportCryptogram, which passes through import and reaches ready only after its check value
 * matches. Services are looked up from the IServiceProvider given at construction.
 */
using System;
using System.IO;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Common;
using Security.Interfaces.Principals;
using Security.Exceptions;


namespace Security.Methods
{


    internal class KeyCryptogram2 : IEncryptionKeyHandle, IEncryptionKeySecret
    {

        private readonly IServiceProvider _sp;
        private State _state;
        private Key _secret;


        /// <summary>
        /// import marks an import in progress; if the import throws, the state stays import and
        /// later imports and Secret reads fail.
        /// </summary>
        enum State { initial, ready, import }

        public Key Secret => GetSecret();


        public KeyCryptogram2(IServiceProvider sp)
        {
            _sp = sp ?? throw new ArgumentNullException();
            _state = State.initial;
        }

        public override string ToString()
            => "KC2(" + _state + ", " + (_secret is null ? null : DigestFormatter.To7String(_secret.ID)) + ")";



        /// <summary>
        /// The Conditional attribute removes calls to Trace unless VERBOSE is defined when the
        /// caller is compiled.
        /// </summary>
        [System.Diagnostics.Conditional("VERBOSE")]
        private void Trace(string message)
            => Log.Debug("[{0,-30}] {1}", this, message);



        /// <summary>
        /// Writes two identifiers then three length-prefixed buffers, in the order ImportCryptogram
        /// reads them back; the secret is created first if none exists yet.
        /// </summary>
        public byte[] ExportCryptogram(Key recipient)
        {

            ValidateExport();

            using var ms = new MemoryStream();
            var p = _sp.GetService<IPrincipalEncryption>().CreateKeyCryptogram(_secret, recipient, out var xkc, out var xiv);

            ms.WriteVarInteger((long)SecuritySerializationIdentifier.KeyCryptogram);
            ms.WriteVarInteger((long)SecuritySerializationIdentifier.KeyAgreement2);
            ms.WriteVarBuffer(xkc);
            ms.WriteVarBuffer(xiv);
            ms.WriteVarBuffer(p);

            return ms.ToArray();
        }



        public Key ImportCryptogram(byte[] data)
        {

            if (_state != State.initial)
            {
                throw new InvalidOperationException("E2250-13: invalid cryptogram state.");
            }

            SetState(State.import);


            var ms = new MemoryStream(data);

            var cgramtype = (SecuritySerializationIdentifier)ms.ReadVarInteger();
            if (cgramtype != SecuritySerializationIdentifier.KeyCryptogram)
            {
                throw new ArgumentException("E2250-12: cryptogram syntax mismatch.");
            }

            // The second identifier is read to advance the stream to the three buffers.
            var methodid = ms.ReadVarInteger();

            var xkc = ms.ReadVarBuffer();
            var xiv = ms.ReadVarBuffer();
            var xpc = ms.ReadVarBuffer();

            var p = _sp.GetService<IPrincipalEncryption>();

            var s = p.DecryptEncryptionContextSecret(xkc, xiv, out var xrefCheck, out var checksum);

            // The third buffer must equal the check value produced by decrypting the first two,
            // otherwise the secret is rejected before it is stored.
            if (!new ByteArrayComparer().Equals(xpc, xrefCheck))
            {
                throw new CryptogramException("E2250-11: cryptogram key check error [" + _sp?.ToString() + "].");
            }

            _secret = s;
            SetState(State.ready);

            return s;
        }





        public byte[] GetSymmetricKey()
        {

            var e = _sp.GetService<IKeyStoreSecret>();

            // The fixed label means an exporter and an importer holding the same secret derive the
            // same key bytes.
            return e.DeriveSessionKey(this.Secret, "--ecckey".ToUTF8());

        }







        void ValidateExport()
        {

            if (_state == State.initial)
            {
                CreateNewSecret();
                SetState(State.ready);
            }
        }


        private void CreateNewSecret()
        {
            if (_state == State.initial)
            {
                var services = this._sp.GetService<IKeyStoreSecret>();
                _secret = services.CreateEphemeral();
                SetState(State.ready);
            }
            else
                throw new InvalidOperationException();
        }


        void SetState(State snew)
        {
            if (_state != snew)
            {
                _state = snew;
            }
        }


        /// <summary>
        /// In initial state a secret is created here, so reading Secret before an import makes a
        /// later ImportCryptogram fail with E2250-13.
        /// </summary>
        Key GetSecret()
        {
            if (_state == State.initial)
            {
                CreateNewSecret();
            }

            if (_state != State.ready)
            {
                throw new InvalidOperationException("E2250-14: encryption key secret is not available.");
            }

            return _secret;
        }





    }  // KeyCryptogram2
}
