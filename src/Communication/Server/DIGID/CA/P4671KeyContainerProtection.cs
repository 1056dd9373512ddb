/*
 * Encrypts and decrypts per-container passwords with AES-256-CBC, using a key derived by
 * PBKDF2-SHA256 from a master password and a salt built from the container's domain, purpose and
 * key identifier. The master password is read once, on first use, from the cubedsca.token file in
 * TokenDirectory or in the current directory. That file is a CMS envelope opened with certificates
 * from the current user's personal store. TokenDirectory must therefore be set before Initialize
 * or any encryption call. Stored blobs are the 16-byte IV followed by the ciphertext of a randomly
 * padded UTF-8 password.
 */
using Common;
using Common.Statistics;

using Communication.Server.DIGID.CA.Data;

using Security;
using Security.Interfaces.Passwords;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Communication.Server.DIGID.CA
{
	public static class P4671KeyContainerProtection
	{
		/// <summary>
		/// A Lazy in its default mode caches a failed load, so after one failure every later use
		/// rethrows the same error.
		/// </summary>
		private static readonly Lazy<IPasswordHandle> _masterpassword =
				new Lazy<IPasswordHandle>(ReadMasterPassword);

		private static String _tokendirectory;

		static private IPasswordHandle MasterPassword { get { return _masterpassword.Value; } }

		public static String TokenDirectory
		{
			get { return _tokendirectory; }
			set { SetTokenDirectory(value); }
		}

		public static void Initialize()
		{
			// Forces the master password to load now, so a missing or unreadable token surfaces at
			// startup and TokenDirectory is locked from here on.
			_ = MasterPassword;
		}

		public static String GeneratePassword()
		{
			// Takes 20 bytes from a cryptographic generator and renders them in Base32.
			return GenerateRandomBytes(20).ToBase32();
		}

		public static Byte[] GenerateRandomBytes(Int32 count)
		{
			var bytes = new Byte[count];
			RandomNumberGenerator.Create().GetBytes(bytes);
			return bytes;
		}

		public static Byte[] EncryptContainerPassword(KeyContainerIdentification container, String password)
		{
			Byte[] encryptedpassword;
			using (var msencrypted = new MemoryStream())
			{
				using (new PerformanceEvent("P4671.KeyContainer.Password.Encrypt"))
				{
					using (var pbkdf = GetContainerProtectionKeyAndIV(container))
					using (var encryptor = pbkdf.CreateEncryptor(pbkdf.Key, pbkdf.IV))
					using (var cipherstream = new CryptoStream(msencrypted, encryptor, CryptoStreamMode.Write))
					{
						// The IV is written to the plain stream before any ciphertext, giving the
						// layout that DecryptContainerPassword expects.
						msencrypted.Write(pbkdf.IV);
						cipherstream.Write(PasswordPad(password));
						// FlushFinalBlock writes the last PKCS7-padded block before ToArray reads
						// the buffer.
						cipherstream.FlushFinalBlock();

						encryptedpassword = msencrypted.ToArray();
					}
				}
			}

			return encryptedpassword;
		}

		public static String DecryptContainerPassword(KeyContainerIdentification container, Byte[] encryptedpassword)
		{
			String decryptedpassword;

			using (var msencrypted = new MemoryStream(encryptedpassword))
			{
				using (new PerformanceEvent("P4671.KeyContainer.Password.Decrypt"))
				{
					// Passing the stream makes the key helper read the leading 16-byte IV, which
					// leaves the position at the ciphertext for the CryptoStream.
					using (var pbkdf = GetContainerProtectionKeyAndIV(container, msencrypted))
					using (var decryptor = pbkdf.CreateDecryptor(pbkdf.Key, pbkdf.IV))
					using (var cipherstream = new CryptoStream(msencrypted, decryptor, CryptoStreamMode.Read))
					using (var mspassword = new MemoryStream())
					{
						cipherstream.CopyTo(mspassword);
						decryptedpassword = PasswordUnPad(mspassword.ToArray());
					}
				}
			}

			return decryptedpassword;
		}

		static private IPasswordHandle ReadMasterPassword()
		{
			IPasswordHandle ph;
			try
			{
				// Falls back to the process working directory when no token directory was set.
				var passwordfile = _tokendirectory ?? Directory.GetCurrentDirectory();
						passwordfile = Path.Combine(passwordfile, "cubedsca.token");

				var protectedpassword = File.ReadAllBytes(passwordfile);
				var unprotectedpassword = UnProtectCmsContent(protectedpassword);

				ph = PasswordFactory.FromPlainText(Encoding.UTF8.GetString(unprotectedpassword));
			}
			catch (Exception ex)
			{
				Log.CreateError()
					.WithEventCode("P4671.KeyContainer.MasterPassword.LoadingError")
					.WithHeader($"E5039-09: DIGID key-container protection password NOT loaded:")
					.WithExceptionData(ex)
					.Submit();
				throw ex.PreserveStackTrace();
			}

			return ph;
		}

		static private Byte[] PasswordPad(String password)
		{
			Byte[] paddedpassword;
			var rand = new Random();
			using (var mspadded = new MemoryStream())
			{
				// Random.Next's upper bound is exclusive, giving 7 to 28 random bytes before the
				// password and 5 to 30 after it. The two lengths are stored in the first two
				// bytes, offset by 37 and 19, and the filler bytes come from the cryptographic
				// generator.
				var leftpad = rand.Next(7, 29);
				var rightpad = rand.Next(5, 31);
				mspadded.WriteByte((Byte)(leftpad + 37));
				mspadded.WriteByte((Byte)(rightpad + 19));
				mspadded.Write(GenerateRandomBytes(leftpad));
				mspadded.Write(password.ToUTF8());
				mspadded.Write(GenerateRandomBytes(rightpad));

				paddedpassword = mspadded.ToArray();
			}

			return paddedpassword;
		}

		static private String PasswordUnPad(Byte[] paddedpassword)
		{
			String password;
			using (var mspadded = new MemoryStream(paddedpassword))
			{
				var leftpad = mspadded.ReadByte() - 37;
				var rightpad = mspadded.ReadByte() - 19;
				_ = mspadded.ReadBuffer(leftpad);
				// Example: leftpad 10, rightpad 6 and a 3-byte password give a 21-byte buffer
				// starting with 47 and 25. Unpadding recovers 10 and 6, and 21 − 2 − 10 − 6 = 3
				// password bytes.
				var passwordlen = paddedpassword.Length - 2 - leftpad - rightpad;
				var passworddat = mspadded.ReadBuffer(passwordlen);

				password = Encoding.UTF8.GetString(passworddat);
			}

			return password;
		}

		static private Aes GetContainerProtectionKeyAndIV(KeyContainerIdentification container, Stream sinput = null)
		{
			var rbg = GetPbKdf(container);
			var aes = Aes.Create();
			// 32 bytes from PBKDF2 make an AES-256 key; the IV is random when encrypting and read
			// from the input when decrypting.
			aes.Key = rbg.GetBytes(32);
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			if (sinput == null) aes.IV = GenerateRandomBytes(16);
			else aes.IV = sinput.ReadBuffer(16);

			return aes;
		}

		static private Rfc2898DeriveBytes GetPbKdf(KeyContainerIdentification container)
		{
			var salt = GetContainerSalt(container);
			MasterPassword.GetPlainText(out var pt0);

			// Uses 20000 PBKDF2 iterations with SHA-256, so the same master password and container
			// always give the same key.
			var rfc = new Rfc2898DeriveBytes(pt0, salt,
					20000, HashAlgorithmName.SHA256);

			return rfc;
		}

		static private Byte[] GetContainerSalt(KeyContainerIdentification container)
		{
			return new String[]{
				container.DomainName,
				container.Purpose,
				// NOTE: The KeyIdentifier is the AlbeLio DEKU used as Salt #0.
				container.KeyIdentifier.ToBase32(),
			}.ToSeparatorList(":").ToSHA256();
		}

		static private void SetTokenDirectory(String value)
		{
			// Once the master password has loaded, the directory can no longer change.
			if (_masterpassword.IsValueCreated) throw new InvalidOperationException(
					$"E5039-08: cannot set directory at this time.");

			// Allow both from the installer and override from environment.
			if (!Uri.TryCreate(value, UriKind.Absolute, out var tokendirectory)) throw new ArgumentException(
					$"E5039-11: invalid token directory URI.");

			// Only an absolute file URI is accepted, and its local path is what gets stored.
			if ("file" != tokendirectory.Scheme) throw new NotSupportedException(
					$"E5039-12: only file-scheme is supported.");

			_tokendirectory = tokendirectory.LocalPath;

			Log.CreateDebug()
				.WithHeader($"M5039-13: DIGID key-container token-directory set to {_tokendirectory.Quote()}.")
				.Submit();
		}

		static private Byte[] UnProtectCmsContent(Byte[] protectedpassword)
		{
			// Use PKCS#7 Locked Envelope the DSCA master password.
			var encryptedcms = new EnvelopedCms();
			encryptedcms.Decode(protectedpassword);

			// The recipient's certificate and key are in the user's store. Mono's Decrypt() does
			// not look there itself ("does not contain the specified recipient"), so the store's
			// certificates are handed in; the framework searches the same store either way.
			using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadOnly);
				encryptedcms.Decrypt(store.Certificates);
			}

			// Content holds the decrypted inner bytes, which the caller reads as UTF-8.
			return encryptedcms.ContentInfo.Content;
		}
	}
}
