/*
 * Groups an anchor key, attachment result and signature for signature checks.
 */
using Common;
using DRATAVEL.Data;
using DRATAVEL.Security;

namespace DORLERIA.Drivers.CUBE.Data
{
	[ObjectDebugCompact]
	public class CubeSignatureData
	{
		public byte[] AnchorKey;
		public AttachResult Attachment;
		public AttachmentSignature Signature;
	}
}
