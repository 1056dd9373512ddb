/*
 * Signature details (status, numeric type, signer and verification bytes) rendered by
 * IdentityToHtmlConverter.
 */
using QUASADEX.Attributes;
using QUASADEX.StereoTypes;

namespace QUASADEX.Commands.Security;

[HtmlConverter("IdentityToHtmlConverter")]
public class SignatureInformation
{
    public SignatureStatus Status;
    public int SignatureType;
    public string Signer;
    public byte[] VerifyData;
}
