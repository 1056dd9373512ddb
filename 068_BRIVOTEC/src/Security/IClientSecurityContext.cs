using System.Security.Cryptography.X509Certificates;

using DRATAVEL.Security;

namespace BRIVOTEC.Security
{
	/// <summary>
	/// The identity a contingent client acts under: its certificate, user name, key identifier
	/// and the signer of its attachments.
	/// </summary>
	public interface IClientSecurityContext
	{
		string UserName { get; }

		string KeyIdentifier { get; }

		IAttachmentSigner AttachmentSigner { get; }

		X509Certificate2 GetCertificate();
	}
}
