using QUASADEX.Catalog;
using QUASADEX.Commands.Identity.Catalog.Parameters;
using QUASADEX.Exceptions;
using QUASADEX.Identification;
using QUASADEX.Security.Implementation.CredentialManager;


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
		public override StereoTypes.StereoType GetKind() => new StereoTypes.CredentialManagerStereoType();
	}
}
