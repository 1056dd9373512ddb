/*
 * RUNS A FOUR-MESSAGE KEY AGREEMENT BETWEEN A CLIENT INSTANCE AND A SERVER INSTANCE. EACH SIDE
 * PASSES THE BYTES IT RECEIVES TO TRANSACT AND SENDS BACK WHATEVER IT RETURNS: COMMITMENT FROM
 * CLIENT, CHALLENGE FROM SERVER, RESPONSE FROM CLIENT, TICKET FROM SERVER. BOTH SIDES APPEND THE
 * SAME THREE 32-BYTE RANDOM VALUES IN THE SAME ORDER TO A PRIVATE STREAM. THE SECOND AND THIRD
 * VALUES TRAVEL ENCRYPTED UNDER THE PEER'S KEY. ONCE AUTHENTICATED, THE HASH OF THAT STREAM IS THE
 * SESSION SECRET, FROM WHICH DERIVESESSIONKEY MIXES KEYS FOR SEPARATE PURPOSES.
 */
namespace BRIVOTEC.Security.X4036 {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using Common;
    using Abstract;
    using Serialization.BER;

    /// <summary>
    /// CHALLENGE AND RESPONSE AUTHENTICATION CONTEXT
    /// THIS IS RUNTIME TRANSIENT OBJECT AND CAN NOT BE PROCESSED SQUENTIALLY
    /// AUTHENTICATION PROCESS ALVAYS RUNNING ON THE FULL REPEAT WHICH MEANS
    /// COSTLY AND NOT SUITED FOR BANDWIDTH WIDTH LIMITED APPLICATION
    /// </summary>
    class X4036AuthenticationContext :
        IAuthenticationContext {
        public bool Client { get; }
        public bool IsAuthenticated { get; private set; }
        public Exception Error { get; private set; }

        protected ISecurityProvider Security { get; }
        /// <summary>
        /// HOLDS, IN ORDER, THE CLIENT VALUE, THE SERVER VALUE AND THE SECOND CLIENT VALUE. IF
        /// EITHER PEER WRITES DIFFERENT BYTES OR A DIFFERENT ORDER, THE TWO SESSION SECRETS DIFFER.
        /// </summary>
        private readonly MemoryStream _sdata;
        /// <summary>
        /// LAZY&lt;T&gt; BUILT THIS WAY CACHES AN EXCEPTION. A DERIVESESSIONKEY CALL BEFORE
        /// AUTHENTICATION FINISHES THEREFORE MAKES EVERY LATER CALL RETHROW THE SAME ERROR, EVEN
        /// AFTER THE HANDSHAKE COMPLETES.
        /// </summary>
        private readonly Lazy<byte[]> _sessionsecret;
        private byte[] SessionSecret => _sessionsecret.Value;
        protected object Key { get; }
        /// <summary>
        /// THE PEER KEY, LOADED FROM THE PUBLICKEY FIELD OF THE COMMITMENT OR CHALLENGE. IT IS USED
        /// ONLY TO ENCRYPT THE RANDOM VALUE SENT TO THAT PEER.
        /// </summary>
        private object _otherkey;
        /// <summary>
        /// NUMBER FROM OBJECTNUMBERFACTORY, USED ONLY IN TOSTRING TO TELL CONTEXTS APART IN TRACE
        /// OUTPUT.
        /// </summary>
        private readonly int _sequence;

        /// <summary>
        /// STANDARD CONSTRUCTOR
        /// </summary>
        /// <param name="sp">SECURITY PROVIDER</param>
        /// <param name="client">CLIENT OR SERVER</param>
        /// <param name="key">KEY OBJECT</param>
        public X4036AuthenticationContext(ISecurityProvider sp, bool client, object key = null) {
            _sequence = ObjectNumberFactory.GetNextID();
            Security = sp ?? throw new ArgumentNullException(nameof(sp));
            // A NULL KEY FALLS BACK TO THE PROVIDER'S DEFAULT KEY.
            Key = key ?? Security.DefaultKey;
            Client = client;
            _sdata = new MemoryStream();
            _sessionsecret = new Lazy<byte[]>(ValidateSessionSecret);
        }

        public override string ToString() {
            return $"{GetType().Name}({_sequence})";
        }

        /// <summary>
        /// CALLS TO THIS OVERLOAD ARE REMOVED FROM BUILDS THAT DO NOT DEFINE THE VERBOSE SYMBOL.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Trace(string message) {
            Log.CreateDebug()
                .WithHeader("[{0,-30}] {1}", this, message)
                .Submit();
        }

        /// <summary>
        /// UNLIKE THE OVERLOAD ABOVE, THIS ONE STAYS IN EVERY BUILD, AND ONLY THE CONDITION DECIDES
        /// WHETHER IT LOGS.
        /// </summary>
        protected void Trace(bool condition, string message) {
            if(condition) {
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .Submit();
            }
        }

        /// <summary>
        /// PERFORM AUTHENTICATION TRANSACTION
        /// </summary>
        /// <param name="message">MESSAGE RECEIVED</param>
        /// <returns>RESPONSE ANSWER</returns>
        /// <exception cref="InvalidOperationException">PROBLEM WITH MESSAGE</exception>
        public byte[] Transact(byte[] message) {
            // ONLY A CLIENT MAY START WITH NULL, WHICH PRODUCES THE OPENING COMMITMENT. A SERVER
            // MUST ALWAYS BE GIVEN A RECEIVED MESSAGE.
            if(message == null) {
                if(Client) {
                    message = CreateCommitment();
                } else {
                    throw new ArgumentException("E4055-25: server authentication expected argument.");
                }
            } else {
                var r = DecodePDU(message);
                if(r != null) {
                    // THE KIND RECEIVED PICKS THE STEP. A SERVER HANDLES COMMITMENT AND RESPONSE,
                    // AND A CLIENT HANDLES CHALLENGE AND TICKET.
                    switch(r.Kind) {
                        case "commitment":
                            message = EncodePDU(CreateChallenge(r));
                            break;
                        case "challenge":
                            message = EncodePDU(CreateResponse(r));
                            break;
                        case "response":
                            message = EncodePDU(CreateTicket(r));
                            // THE SERVER COUNTS AS AUTHENTICATED AS SOON AS IT HAS RECORDED THE
                            // THIRD VALUE, BEFORE ITS TICKET REACHES THE CLIENT.
                            IsAuthenticated = true;
                            break;
                        case "ticket":
                            // NULL TELLS THE CLIENT'S CALLER THAT NOTHING MORE IS TO BE SENT.
                            message = null;
                            IsAuthenticated = true;
                            break;
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// GET KEY THAT CAN BE USED TO CREATE ENCRYPTION OPERATION. TWEAK SHOULD
        /// BE DIFFERENT FOR CLIENT AND SERVER.
        /// </summary>
        /// <param name="tweak">KEY BLEND FACTOR</param>
        /// <returns>MIXED KEY</returns>
        public byte[] DeriveSessionKey(byte[] tweak) {
            // HASHES THE SESSION SECRET FOLLOWED BY THE TWEAK WITH TOSHA256, SO DIFFERENT TWEAKS
            // GIVE DIFFERENT KEYS FROM ONE SECRET. A NULL TWEAK HASHES THE SECRET ALONE.
            return SessionSecret.Concat(tweak ?? new byte[0]).ToSHA256();
        }

        /// <summary>
        /// CREATE FIRST COMMITMENT
        /// </summary>
        /// <returns>COMMITMENT PDU</returns>
        private byte[] CreateCommitment() {
            var c = new APDU();
            c.Kind = "commitment";
            c.PublicKey = Security.Encode(Key, SecurityFormat.RawPrivate);
            // THE CLIENT'S FIRST VALUE TRAVELS UNENCRYPTED AND IS THE FIRST ENTRY OF THE SESSION
            // DATA.
            c.RV = CreateRandom(32);
            _sdata.Write(c.RV);
            return EncodePDU(c);
        }

        private APDU CreateChallenge(APDU commitment) {
            _otherkey = Security.Load(commitment.PublicKey);
            var rv = CreateRandom(32);
            // THE SERVER WRITES THE CLIENT VALUE BEFORE ITS OWN, MATCHING THE ORDER IN WHICH THE
            // CLIENT RECORDS THEM.
            _sdata.Write(commitment.RV);
            _sdata.Write(rv);
            var a = new APDU();
            a.Kind = "challenge";
            a.PublicKey = Security.Encode(Key, SecurityFormat.RawPrivate);
            // ONLY THE HOLDER OF THE CLIENT'S KEY CAN RECOVER THE SERVER VALUE FROM THIS FIELD.
            a.RV = Security.Encrypt(_otherkey, rv);
            return a;
        }

        private APDU CreateResponse(APDU challenge) {
            _otherkey = Security.Load(challenge.PublicKey);
            var rv = CreateRandom(32);
            // DECRYPTING WITH ITS OWN KEY GIVES THE CLIENT THE SERVER VALUE, WHICH IT WRITES
            // SECOND. ITS NEW VALUE GOES THIRD.
            _sdata.Write(Security.Decrypt(Key, challenge.RV));
            _sdata.Write(rv);
            var a = new APDU();
            a.Kind = "response";
            a.RV = Security.Encrypt(_otherkey, rv);
            return a;
        }

        private APDU CreateTicket(APDU response) {
            // THE SERVER RECOVERS THE THIRD VALUE, WHICH COMPLETES ITS SESSION DATA. THE TICKET
            // ITSELF CARRIES NO FIELDS.
            _sdata.Write(Security.Decrypt(Key, response.RV));
            var a = new APDU();
            a.Kind = "ticket";
            return a;
        }

        /// <summary>
        /// BUILDS A BER SEQUENCE WITH THE KIND AS A UTF-8 STRING, THEN OPTIONALLY PUBLICKEY AS
        /// CONTEXT TAG 1 AND RV AS CONTEXT TAG 2, EACH WRAPPING AN OCTET STRING. NULL FIELDS ARE
        /// LEFT OUT.
        /// </summary>
        private byte[] EncodePDU(APDU argument) {
            var r = BERNode.CreateSequence();
            r.Nodes.Add(BERNode.CreateUTF8String(argument.Kind));
            var x = argument.PublicKey;
            if(x != null) {
                var o = BERNode.CreateOctetString(x);
                r.Nodes.Add(BERNode.CreateContextSpecific(1, o));
            }
            x = argument.RV;
            if(x != null) {
                var o = BERNode.CreateOctetString(x);
                r.Nodes.Add(BERNode.CreateContextSpecific(2, o));
            }
            return r.GetOuterBytes();
        }

        private APDU DecodePDU(byte[] bytes) {
            var n = BERNode.Parse(bytes);
            // AN EMPTY SEQUENCE HAS NO KIND AND IS REJECTED WITH E4056-04.
            DecodeCheck(n.Nodes.Count > 0);
            var rt = new APDU();
            rt.Kind = n.Nodes[0].GetUTF8String();
            // READS THE OCTET STRING INSIDE CONTEXT TAGS 1 AND 2 AND SKIPS ANY OTHER TAG, SO
            // FIELDS MAY APPEAR IN ANY ORDER.
            for(var i = 1; i < n.Nodes.Count; i++) {
                var c = n.Nodes[i];
                switch(c.Tag.Number) {
                    case 0x01:
                        rt.PublicKey = c.Nodes[0].Value;
                        break;
                    case 0x02:
                        rt.RV = c.Nodes[0].Value;
                        break;
                }
            }
            return rt;
        }

        /// <summary>
        /// FACTORY FOR THE LAZY SESSION SECRET. IT THROWS E4056-11 UNTIL THIS SIDE IS
        /// AUTHENTICATED, THEN RETURNS THE HASH OF THE SESSION DATA.
        /// </summary>
        private byte[] ValidateSessionSecret() {
            if(IsAuthenticated) {
                // REWINDS FIRST, BECAUSE THE WRITES LEFT THE POSITION AT THE END.
                _sdata.Position = 0;
                var rt = _sdata.ToSHA256();
                _sdata.Position = 0;
                return rt;
            } else {
                throw new InvalidOperationException("E4056-11: authentication context is not ready.");
            }
        }

        private void DecodeCheck(bool expression, string note = null) {
            if(!expression) {
                throw new ArgumentException(note ?? "E4056-04: BER encoding not accepted.");
            }
        }

        private byte[] CreateRandom(int count) {
            var rt = new byte[count];
            // A NEW GENERATOR FILLS THE BUFFER WITH CRYPTOGRAPHIC RANDOM BYTES. EVERY CALLER HERE
            // ASKS FOR 32.
            RandomNumberGenerator.Create().GetBytes(rt);
            return rt;
        }

        /// <summary>
        /// IN-MEMORY FORM OF ONE HANDSHAKE MESSAGE. EACH KIND SETS ONLY THE FIELDS IT NEEDS.
        /// </summary>
        class APDU {
            public string Kind;
            public byte[] RV;
            public byte[] PublicKey;
        }
    }
}
