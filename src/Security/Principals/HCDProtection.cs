/*
 * Binds one key to a service provider to do key encryption work for a principal. It creates
 * ephemeral secrets encrypted to that key as an r and c pair, re-encrypts secrets to other
 * recipients, and recovers a secret from r and c. Each call resolves IKeyStoreSecret and
 * IKeyStoreEncryption from the provider again.
 */
using Common;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Principals;
using System;

namespace Security.Principals
{
	public class HCDProtection : IPrincipalEncryption
	{
		private readonly System.IServiceProvider _sp;
		private readonly Key _key;

		public HCDProtection(IServiceProvider sp, Key key)
		{
			this._sp = sp;
			this._key = key;
		}

		#region IPrincipalEncryption Members
		/// <summary>
		/// The keycheck uses the same label as DecryptEncryptionContextSecret, so a holder of _key
		/// can decrypt r and c and compare the check values.
		/// </summary>
		public void CreateSymmetricKey(out byte[] r, out byte[] c, out byte[] keycheck)
		{
			Key secret;

			var ks = _sp.GetService<IKeyStoreSecret>();

			secret = ks.CreateEphemeral();
			_sp.GetService<IKeyStoreEncryption>().EncryptKey(secret, _key, out r, out c);
			keycheck = ks.DeriveSessionKey(secret, "--check??".ToUTF8());
		}

		public void CreateSignatureKey(out byte[] r, out byte[] c, out byte[] publickey)
		{
			var secret = _sp.GetService<IKeyStoreSecret>().CreateEphemeral();
			_sp.GetService<IKeyStoreEncryption>().EncryptKey(secret, _key, out r, out c);
			publickey = secret.RawData;
		}

		public byte[] CreateKeyCryptogram(Key tobencrypted, Key recipient, out byte[] r, out byte[] c)
		{
			var ks = _sp.GetService<IKeyStoreSecret>();
			_sp.GetService<IKeyStoreEncryption>().EncryptKey(tobencrypted, recipient, out r, out c);
			return ks.DeriveSessionKey(tobencrypted, "--check??".ToUTF8());
		}

		/// <summary>
		/// Reverses CreateSymmetricKey with _key. The enckey uses a second label, so it differs
		/// from keycheck even though both come from the same secret.
		/// </summary>
		public Key DecryptEncryptionContextSecret(byte[] r, byte[] c, out byte[] keycheck, out byte[] enckey)
		{
			Key secret;

			var ks = _sp.GetService<IKeyStoreSecret>();

			secret = _sp.GetService<IKeyStoreEncryption>().DecryptKey(_key, r, c);
			keycheck = ks.DeriveSessionKey(secret, "--check??".ToUTF8());
			enckey = ks.DeriveSessionKey(secret, "--ecckey".ToUTF8());
			return secret;
		}

		public void DuplicateSymmetricKey(Key secret, Key recipientkey, out byte[] r, out byte[] c)
		{
			_sp.GetService<IKeyStoreEncryption>().EncryptKey(secret, recipientkey, out r, out c);
		}

		public void CalculateSignature(Key secret, Key signer, byte[] m, out byte[] r, out byte[] s)
		{
			throw new NotImplementedException();
		}

		public bool VerifySignature(Key secret, Key signer, byte[] m, byte[] r, byte[] s)
		{
			throw new NotImplementedException();
		}
		#endregion
	}
}
