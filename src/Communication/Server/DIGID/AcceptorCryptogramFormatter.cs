/*
 * Turns elliptic-curve keys into URI text and handles the password step of a key exchange.
 * EncodeCommitment exports a key as a point. SupplyPassword parses a colon-separated message
 * carrying two peer points, derives a shared secret with the local key and hands it to the key
 * store's password service. All key work goes through services fetched from the key store handle
 * given to the constructor.
 */
using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using Common;
using Communication.Server.DIGID.Conversion;
using Security;
using Security.Interfaces.KeyStores;
using Security.Methods.Asymmetric;
using Security.Methods.Symmetric;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Communication.Server.DIGID
{
    public class AcceptorCryptogramFormatter
    {
		/// <summary>
		/// Gets the key store handle used for the cryptographic operations.
		/// </summary>
		public IKeyStoreHandle KeyStore { get; }

		public AcceptorCryptogramFormatter(IKeyStoreHandle store) => KeyStore = store ?? throw new ArgumentNullException();

        public Object EncodeCommitment(Key R1)
        {
			// The key is exported in uncompressed public form before encoding, so only the public
			// point leaves the key store.
			var data = KeyStore.GetService<IKeyStoreLoad>().Export(R1, new UncompressedECPublicKey());
			return CurvePointConverter.EncodePointToURI(data);
        }

        /// <summary>
        /// Expects adata as "quasadex:2110:&lt;kind&gt;:" followed by two curve points of four parts
        /// each. A null adata counts as empty, so the first check throws ArgumentException.
        /// </summary>
        public Object SupplyPassword(Key R1, String adata, String username, String password, Int32 pwdkind)
        {
			Object rVal;
            // Splitting once into an array lets the Skip chains built by the helpers be enumerated
            // again without re-parsing; each helper consumes from the front and replaces the
            // sequence with what remains.
            IEnumerable<String> parts = adata?.Split(':') ?? new String[0];

			CheckPart(ref parts, "quasadex");
			CheckPart(ref parts, "2110");
			var ckind1 = ReadPart(ref parts);

			// Order matters: the first four parts after the kind are R2 and the next four are S2,
			// and each call advances parts past the four it used.
			var R2 = LoadFromParts(ref parts, this.KeyStore);
			var S2 = LoadFromParts(ref parts, this.KeyStore);
			// K2 is the secret computed from the local R1 and the peer's R2.
			var K2 = KeyStore.GetService<IKeyStoreSecret>().CalculateSecret(R1, R2);

			var np = KeyStore.GetService<IPasswordStore>();
			var hp = PasswordHashComputer.ComputePH1(username.ToUTF8(), password.ToUTF8());
			Byte[] Sk =null,Pr;

			// Kind 3 begins activation and kind 4 creates a verifier; any other kind throws before
			// the reply is built, so Sk is set on every path that reaches it.
			switch (pwdkind) {
				case 3:
					np.BeginPasswordActivation(hp, S2, K2, out Pr, out Sk);
					break;
				case 4:
					np.CreatePasswordVerifier(hp, S2, K2, out Pr, out Sk);
					break;
				default: throw new NotSupportedException();
			}

			// The reply echoes the kind, for example "quasadex:2110:3:<point>:0x<hex of Sk>".
			rVal = "quasadex:2110:"+ pwdkind + ":" + CurvePointConverter.EncodePointToURI(Pr) + ":0x" + Sk.ToHex();
			return rVal;
		}

		private void CheckPart(ref IEnumerable<string> parts, String v)
		{
			if (parts.FirstOrDefault() == v)
				parts = parts.Skip(1);
			else throw new ArgumentException("E2625-32: OPENID credential data malformed, expected " + v.Quote() + ".");
		}
		private Int32 ReadPart(ref IEnumerable<string> parts)
		{
			// Throws InvalidOperationException when no parts remain and FormatException when the
			// part is not an integer.
			Int32 rVal = Int32.Parse(parts.First());
			parts = parts.Skip(1);
			return rVal;
		}
		private Key LoadFromParts(ref IEnumerable<String> parts, IKeyStoreHandle store)
		{
			var data = CurvePointConverter.DecodePointFromParts(parts);
			var key = store.GetService<IKeyStoreLoad>().LoadKey(data);
			// Skipping happens only after a successful load, so a failing decode or load leaves
			// parts unchanged.
			parts = parts.Skip(4);
			return key;
		}
	}
}
