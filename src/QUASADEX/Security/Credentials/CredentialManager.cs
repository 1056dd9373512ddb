/*
 * Wraps CredentialManager0Z for an execution target and changes only the kind it reports; GetKind
 * builds a new stereotype instance on each call.
 */
using QUASADEX.Catalog;
using QUASADEX.Exceptions;


namespace QUASADEX.Security.Credentials
{
	internal class CredentialManager : CredentialManager0Z
	// ========================================================
	{
		public CredentialManager(IExecutionTarget et)
			: base(et)
		{
		}

		/// <summary>
		/// Reports the credential manager stereotype.
		/// </summary>
		public override StereoType GetKind() => new StereoTypes.CredentialManagerStereoType();
	}
}
