using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using Common;
using Security.Interfaces;

namespace QUASADEX.Security.Credentials
{
	/// <summary> A 'virtual' credential implementation that is used to compare 'to-be-digested' 
	/// material with a 'message digest'. </summary>
	public class StaticDigestCredential : CredentialObject
	{
		private readonly byte[] _keymaterial;

		/// <summary>
		/// Keeps the ToSHA256 result of the material, not the material itself; null material
		/// throws.
		/// </summary>
		public StaticDigestCredential(IExecutionTarget et, string tobedigested) : base(et)
		{
			var keymaterial = tobedigested?.ToSHA256();

			if (keymaterial == null)
				throw new System.ArgumentNullException();

			_keymaterial = keymaterial;
		}

		public override IQualifier CatalogAnchor => null;

		public override System.IO.Stream Content => throw new System.NotSupportedException("digest credentials cannot be exported.");

		/// <summary>
		/// Accepts a message digest, given as bytes or as a password handle, equal to the digest
		/// of the material.
		/// </summary>
		public override bool AcceptCredential(object credential)
		{
			// A password handle is tried first, then raw bytes; anything else, null included,
			// throws.
			var digest = (credential as IPasswordKeyHandle)?.GetPassword() ?? credential as byte[]
				?? throw new System.NotSupportedException("digest credential does not support validation of [" + credential + "].");

			return ByteArrayComparer.CompareS(digest, _keymaterial) == 0;
		}

		public override object Read(object key)
		{
			// A null key returns the stored digest array itself.
			return key == null ? _keymaterial : base.Read(key);
		}
	}
}
