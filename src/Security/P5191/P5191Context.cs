/*
 * Runs one side of a mutual-authentication handshake as an event-driven state machine. Each public
 * Transact call queues an event; its handler decodes the incoming message, dispatches on the
 * message type and returns the encoded reply. The client moves Initial, ChallengeWait, TicketWait,
 * Completed, and the responder moves Initial, ResponseWait, Completed. The two sides exchange
 * ephemeral public keys and compute a shared secret S in a lazily created volatile key store. They
 * then exchange certificates and nonces, signed and protected with keys derived from S. S and both
 * nonces later feed DeriveSessionKey.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Common;
using Common.Stateful;
using Common.X509;
using Security.P5191.Data;
using Security.Configuration;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Security.Protection;

namespace Security.P5191
{
	internal sealed class P5191Context : StatefulObject, IP5191Context
	{
		/// <summary>
		/// Null unless the context has entered the Failed state.
		/// </summary>
		public Exception Error => (State as Failed)?.Error;
		public bool IsCompleted => (State is Completed);
		public P5191CredentialProvider LocalCredential { get; }
		/// <summary>
		/// R1 is the client's ephemeral key: generated on the client, and imported from its public
		/// key on the responder. R2 is the same for the responder, and S is the secret computed
		/// from the two.
		/// </summary>
		Key R1 { get; set; } = null;
		Key R2 { get; set; } = null;
		Key S { get; set; } = null;
		/// <summary>
		/// NonceH comes from the responder's Challenge and NonceC from the client's Response. On
		/// either side both are set by the time Completed is entered.
		/// </summary>
		byte[] NonceH { get; set; } = null;
		byte[] NonceC { get; set; } = null;

		public P5191CredentialProvider RemoteCredential { get; private set; } = null;

		IP5191Credential IP5191Context.RemoteCredential => RemoteCredential;

		/// <summary>
		/// Built on first use through ValidateKeyStore. Dispose releases it only if it was actually
		/// created.
		/// </summary>
		readonly Lazy<IKeyStore> _keystore = null;
		IKeyStore KeyStore => _keystore.Value;

		public bool IsResponder { get; }
		public Func<IP5191Credential> SelectCredential { get; set; } = null;
		/// <summary>
		/// Must be assigned before a peer certificate arrives, or ImportHerCertificate throws. A
		/// false result rejects the peer and fails the handshake.
		/// </summary>
		public Func<IP5191Credential, bool> ValidateCredential { get; set; } = null;

		#region *** sub-classes ***
		/// <summary>
		/// Common base of the three waiting states, so EnsureState&lt;PendingState&gt; would accept
		/// any of them.
		/// </summary>
		abstract class PendingState : StateBase
		{
			protected PendingState() : base() { }
		}
		class ChallengeWait : PendingState
		{
			public ChallengeWait() : base() { }
		}
		class ResponseWait : PendingState
		{
			public ResponseWait() : base() { }
		}
		class TicketWait : PendingState
		{
			public TicketWait() : base() { }
		}

		class Completed : StateBase
		{
			public Completed() : base() { }
		}
		class Failed : StateBase
		{
			public Exception Error { get; }
			public Failed(Exception error) =>
				Error = error;
		}
		#endregion
		#region *** [event handlers] ***
		/// <summary>
		/// Carries the encoded request in and the encoded reply out; the task returned by Transact
		/// completes when the handler calls Complete.
		/// </summary>
		class TransactEvent : WaitableEventTaskBase<byte[], byte[]>
		{
			public TransactEvent(byte[] parameters) : base(parameters) { }
		}
		class ErrorEvent : EventBase
		{
			public Exception Error { get; }
			public ErrorEvent(Exception error) : base() => Error = error;
		}
		#endregion

		readonly int _id = ObjectNumberFactory.GetNextID();
		public override string ToString() => $"{this.GetType().Name}({_id})";

		public P5191Context(IP5191Credential credential, bool isresponder) : base()
		{
			IsResponder = isresponder;
			LocalCredential = (P5191CredentialProvider)credential;
			_keystore = new(ValidateKeyStore);

			AddHandler<TransactEvent>(ProcessTransact);
			AddHandler<ErrorEvent>(ProcessError);
		}
		bool Verbose => ClassTrace.IsTraceEnabled(typeof(P5191Context));
		void EnsureState<T>()
		{
			// IsAssignableFrom lets a subclass of T pass, and this holds for Initial as well.
			if (!typeof(T).IsAssignableFrom(State.GetType()))
				throw new InvalidOperationException($"E5191-05: expected state [{typeof(T).Name}] while in state [{State}].");
		}
		void EnsureTrue(bool condition, string? message = null)
		{
			if (!condition)
				throw new ApplicationException(message ?? "E5191-17: condition check failed.");
		}
		IKeyStore ValidateKeyStore()
		{
			IKeyStore keystore = new KeyStoreFactory().CreateKeyStore(
				new KeyStoreParameters(new DefaultVolatileKeyStoreConfiguration()) { Label = "P5191" });
			return keystore;
		}
		/// <summary>
		/// Protocol entry point where a serialized protocol data unit is transacted asynchronously.
		/// </summary>
		/// <param name="content">The encoded protocol data unit.</param>
		/// <returns>An asynchronous task with the serialized response protocol data unit as result.</returns>
		public Task<byte[]?> Transact(byte[] content)
		{
			// Passing null content starts the client side, because the handler maps a null request
			// to CreateCommitment.
			return QueueEvent(new TransactEvent(content)).Task;
		}
		public byte[] DeriveSessionKey(bool isresponder, byte[] tweak)
		{
			if (!IsCompleted)
				throw new InvalidOperationException("E5193-08: protocol not ready.");
			// A null tweak counts as empty. The label, the tweak, NonceC and NonceH are
			// concatenated in that order and hashed. Both peers get the same key only if they pass
			// equal tweaks.
			tweak = tweak ?? new byte[0];
			tweak = "p5191-general".ToUTF8().Concat(tweak).Concat(NonceC).Concat(NonceH).ToSHA256();
			return KeyStore.DeriveSessionKey(S, tweak);
		}
		protected override void Dispose(bool disposing)
		{
			// Checking IsValueCreated avoids building a key store only to dispose it.
			if (_keystore.IsValueCreated)
				_keystore.Value.Dispose();
			base.Dispose(disposing);
		}
		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			// S.ID is logged in digest form.
			if (snew is Completed)
			{
				Trace(false, LogSeverity.Information,
					$"M5191-16: authentication protocol successfully established shared secret {DigestFormatter.To20String(S.ID)}.");
			}
		}
		void ProcessTransact(TransactEvent e)
		{
			Exception? error = null;
			try
			{
				// A null payload gives a null message, which the dispatcher treats as Unspecified.
				P5191DU? q = e.Parameters != null ? P5191Serializer.DecodePDU(e.Parameters) : null;
				var a = Transact(q);
				// After a Ticket the reply is null, so Result stays unset and the awaiting caller
				// receives no bytes to send.
				if (a != null)
				{
					e.Result = P5191Serializer.EncodePDU(a);
				}
			}
			catch (Exception e1)
			{
				error = e1;
				// The failure is reported twice: the awaiting task completes with the exception,
				// and a queued ErrorEvent later moves the context to Failed.
				QueueEvent(new ErrorEvent(e1));
			}
			e.Complete(error);
		}
		void ProcessError(ErrorEvent e)
		{
			// A second error after Failed, or any error after Final, is only reported and does not
			// change state.
			if (State is not Failed && State is not Final)
			{
				SetState(new Failed(e.Error));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}
		P5191DU? Transact(P5191DU? q)
		{
			Trace(Verbose, $"M5191-09: ----> {q?.TypeID} ...");
			try
			{
				// A message of an unexpected type for the current state is not rejected here; the
				// EnsureState call in each handler rejects it.
				switch (q?.TypeID ?? MessageType.Unspecified)
				{
					case MessageType.Unspecified: return CreateCommitment(q);
					case MessageType.Commitment: return AcceptCommitment(q);
					case MessageType.Challenge: return AcceptChallenge(q);
					case MessageType.Response: return AcceptResponse(q);
					case MessageType.Ticket: return AcceptTicket(q);
					default: throw new NotSupportedException($"E5191-12: message type {q?.TypeID} was not supported.");
				}
			}
			catch (Exception e)
			{
				// Every failure inside a handler is wrapped together with the state the context
				// was in.
				throw new P5191Exception($"E5195-01: authentication protocol error in state [{State}].", e);
			}
		}
		P5191DU? CreateCommitment(P5191DU q)
		{
			EnsureState<Initial>();
			EnsureTrue(!IsResponder, "E5191-18: not a client.");
			// Only the client's public key is sent; S cannot be computed until the responder's key
			// arrives in the Challenge.
			R1 = GenerateEccKey();
			var r = new P5191DU
			{
				TypeID = MessageType.Commitment,
				pubkey = ExportEccPublicKey(R1),
			};
			SetState(new ChallengeWait());
			return r;
		}
		P5191DU? AcceptCommitment(P5191DU q)
		{
			EnsureState<Initial>();
			EnsureTrue(IsResponder, "E5191-18: not a responder.");
			R1 = ImportEccPublicKey(q.pubkey);
			R2 = GenerateEccKey();
			// The responder holds both keys at this point, so S is available before any reply is
			// protected or signed.
			S = ComputeSharedSecret(true);

			NonceH = CreateNonce();
			var pc = new ProtectedContent
			{
				Nonce = NonceH,
				Certificate = ExportMyCertificate(),
			};
			var r = new P5191DU
			{
				TypeID = MessageType.Challenge,
				pubkey = ExportEccPublicKey(R2),
			};
			// Signed before r.content is assigned, and while NonceC is still null. The client
			// verifies with the same nonce values.
			pc.SignatureData = ComputeSignature(r, pc);
			r.content = ProtectContent(pc);

			SetState(new ResponseWait());
			return r;
		}
		P5191DU? AcceptChallenge(P5191DU q)
		{
			EnsureState<ChallengeWait>();
			EnsureTrue(!IsResponder, "E5191-19: not a client.");
			R2 = ImportEccPublicKey(q.pubkey);
			// S must exist before UnprotectContent, because the protection key is derived from it.
			S = ComputeSharedSecret(false);
			var pc = UnprotectContent(q.content);
			ImportHerCertificate(pc.Certificate);
			// NonceH is stored before ValidateSignature, and NonceC is only created afterwards.
			// This gives the verification the same nonce values the responder signed with.
			NonceH = pc.Nonce;
			ValidateSignature(q, pc);

			NonceC = CreateNonce();
			pc = new ProtectedContent
			{
				Nonce = NonceC,
				Certificate = ExportMyCertificate(),
			};
			var r = new P5191DU
			{
				TypeID = MessageType.Response,
			};
			pc.SignatureData = ComputeSignature(r, pc);
			r.content = ProtectContent(pc);

			SetState(new TicketWait());
			return r;
		}
		P5191DU? AcceptResponse(P5191DU q)
		{
			EnsureState<ResponseWait>();
			EnsureTrue(IsResponder, "E5191-19: not a responder.");
			var pc = UnprotectContent(q.content);
			ImportHerCertificate(pc.Certificate);
			// Here NonceC is stored before verification, matching the client, which created NonceC
			// before signing.
			NonceC = pc.Nonce;
			ValidateSignature(q, pc);

			// The Ticket carries only a fresh random nonce, with no certificate or signature.
			pc = new ProtectedContent
			{
				Nonce = CreateNonce(),
			};
			var r = new P5191DU
			{
				TypeID = MessageType.Ticket,
				content = ProtectContent(pc),
			};

			SetState(new Completed());
			return r;
		}
		P5191DU? AcceptTicket(P5191DU q)
		{
			EnsureState<TicketWait>();
			EnsureTrue(!IsResponder, "E5191-19: not a client.");

			// Returning null tells ProcessTransact that there is no reply to encode.
			SetState(new Completed());
			return null;
		}
		byte[] CreateNonce(int numberofbytes = 16)
		{
			// The default is 16 random bytes from the platform cryptographic generator.
			var nonce = new byte[numberofbytes];
			RandomNumberGenerator.Create().GetBytes(nonce);
			return nonce;
		}
		Key ComputeSharedSecret(bool host)
		{
			// The locally generated key is always the first argument and the peer's public key the
			// second.
			return host
				? KeyStore.CalculateSecret(R2, R1)
				: KeyStore.CalculateSecret(R1, R2);
		}
		Key GenerateEccKey()
		{
			return KeyStore.CreateEphemeral();
		}
		byte[] ExportEccPublicKey(Key r2)
		{
			return KeyStore.Export(r2);
		}
		Key ImportEccPublicKey(byte[] pubkey)
		{
			return KeyStore.LoadKey(pubkey);
		}
		byte[] DeriveProtectionKey(bool forunprotect)
		{
			// For the client, protecting uses "client" and unprotecting uses "host". The responder
			// is the reverse, so each direction uses one shared key on both ends.
			string target = (forunprotect && IsResponder) || (!forunprotect && !IsResponder) ? "client" : "host";
			target = $"p5191:handshake:{target}";
			return KeyStore.DeriveSessionKey(S, target.ToSHA256());
		}
		IProtocolProtection CreateProtocolProtection(byte[] key)
		{
			var p = new Aes3424Protection();
			p.SetKey(key);
			return p;
		}
		ProtectedContent UnprotectContent(byte[] content)
		{
			var key = DeriveProtectionKey(true);
			var p = CreateProtocolProtection(key);
			return P5191Serializer.DecodeProtectedContent(p.UnProtect(content))!;
		}
		byte[] ProtectContent(ProtectedContent pc)
		{
			var content = P5191Serializer.EncodeProtectedContent(pc);
			var key = DeriveProtectionKey(false);
			var p = CreateProtocolProtection(key);
			return p.Protect(content);
		}
		CertificateData ExportMyCertificate()
		{
			return LocalCredential.GetCertificateData();
		}
		void ImportHerCertificate(CertificateData cdata)
		{
			// The received attributes go through the same checks as local credentials, so a
			// missing network name or non-UTC timestamp fails here.
			var cred = (P5191CredentialProvider)P5191Factory.ImportCredential(cdata);
			if (ValidateCredential == null)
				throw new ArgumentNullException(nameof(ValidateCredential));
			if (ValidateCredential(cred!))
				RemoteCredential = cred;
			else
				throw new ApplicationException("E5193-04: remote credential was not accepted.");
		}
		byte[] ComputeSignature(P5191DU r, ProtectedContent pc)
		{
			// The same derived key, plus the current NonceH and NonceC, goes into the encoding on
			// both signer and verifier, so both must hold an equal S.
			var signkey = KeyStore.DeriveSessionKey(S, "P5191:signed-shared-secret".ToSHA256());
			var tbs = P5191Serializer.EncodeTBS(r, pc, signkey, NonceH, NonceC);
			return LocalCredential.ComputeSignature(tbs);
		}
		void ValidateSignature(P5191DU q, ProtectedContent pc)
		{
			EnsureTrue(pc.SignatureData != null);
			var signkey = KeyStore.DeriveSessionKey(S, "P5191:signed-shared-secret".ToSHA256());
			var tbs = P5191Serializer.EncodeTBS(q, pc, signkey, NonceH, NonceC);
			// RemoteCredential was set by the ImportHerCertificate call just before this in each
			// caller.
			if (!RemoteCredential!.VerifySignature(tbs, pc.SignatureData!))
				throw new ApplicationException("E5191-16: signature verification error.");
		}
	}
}
