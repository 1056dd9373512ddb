using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Security.Credentials
{
	/// <summary> A 'virtual' credential implementation that is used to compare 'to-be-digested' 
	/// material with a 'message digest'. </summary>
	public class StaticDigestCredential : CredentialObject
	{
		private readonly byte[] _keymaterial;

		public StaticDigestCredential(IExecutionTarget et, string tobedigested) : base(et)
		{
			var keymaterial = tobedigested?.ToSHA256();

			if (keymaterial == null)
				throw new System.ArgumentNullException();

			_keymaterial = keymaterial;
		}

		public override object Read(object key)
		{
			return key == null ? _keymaterial : base.Read(key);
		}
	}
}
