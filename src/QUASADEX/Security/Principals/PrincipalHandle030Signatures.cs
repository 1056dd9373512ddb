/*
 * Signs and checks attachment signatures for a principal. CalculateSignature builds the bytes to
 * sign from the signature type, the data and the radical's content type, index and content key. It
 * signs them with the subclass's CalculateDSASignature and tags the result with this principal's
 * KeyID. ValidateSignature rebuilds the same bytes from the stored signature type and verifies
 * them with the public key of the signer service taken from the principal passed as argument; any
 * other argument throws.
 */
using System;

using Common;

using Cube.Interface;
using Cube.Interface.Security;
using Cube.Exceptions;
using Cube.Converters;

using Security;
using Security.Interfaces.Principals;

using QUASADEX.Extensions;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Security.Principals
{
    public abstract class PrincipalHandle030Signatures : PrincipalHandle027GroupMembership, IAttachmentSigner
    {
        public abstract byte[] CalculateDSASignature(byte[] m);

        public PrincipalHandle030Signatures(IExecutionTarget target) : base(target)
        {}

        public AttachmentSignature CalculateSignature(SignatureType type, AttachmentRadical r, byte[] d)
        {
            var tosign = GetToBeSigned(type, r, d);

            AttachmentSignature sig = new AttachmentSignature();
            sig.SignatureType = (int)type;
            sig.Signer = KeyID;
            sig.VerifyData = CalculateDSASignature(tosign);

            return sig;
        }

        public bool ValidateSignature(AttachmentRadical r, byte[] d, AttachmentSignature s, object argument)
        {
            bool success;
            if (argument is ISecurityPrincipal principal)
            {
                IPrincipalSigner signer = principal.GetService<IPrincipalSigner>();
                // The stored signer must match the expected key id before any cryptographic check,
                // and a mismatch is logged and thrown rather than returned as false.
                if (s.Signer != ((ISecurityPrincipal)signer).KeyID)
                {
                    string msg = "E2072-07: CUBE attachment signer " + s.Signer.Quote() + " did not correspond to expected value " + 
                                     ((ISecurityPrincipal)signer).KeyID.Quote() + ".";
                    Warning(msg);
                    throw new SignerMismatchException(msg);
                }

                byte[] tosign = GetToBeSigned((SignatureType)s.SignatureType, r, d);

                success = signer.VerifyDSASignature(tosign, ((ISecurityPrincipal)signer).GetPublicKey(), s.VerifyData);
            }
            else
            {
                throw new ArgumentException("E2848-05: CUBE attachment signature validation requires signer argument.");
            }

            return success;
        }

        /// <summary>
        /// Signing and verification both go through this one conversion, so the byte layout is the
        /// same on each side.
        /// </summary>
        private byte[] GetToBeSigned(SignatureType sigtype, AttachmentRadical r, byte[] d)
        {
            return (new AttachmentSignatureConverter()).
                        GetToBeSigned(sigtype, d, r.ContentType, r.Index, r.ContentKey);
        }
    }
}
