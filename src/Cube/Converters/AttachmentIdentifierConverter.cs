// ==========================================================================
// AttachmentIdentifierConverter.cs
// ==========================================================================

namespace Cube.Converters
{
   using System;
   using System.Linq;
   using Interface;
   using Common;

/// <summary>
/// Converts an attachment signature into its unique attachment identifier (ATID)
/// </summary>
/// <remarks>
/// The ATID is the fundamental unit of identification for CUBE attachments.
/// </remarks>
public static class AttachmentIdentifierConverter
{
   /// <summary>
   /// Converts a signable binary blob into its ATID.
   /// </summary>
   public static byte[] GetATID(byte[] a, AttachmentRadical p, AttachmentMode mode)
   { // depending on the mode, get the known signature type:
     // ------------------------------------------------------------------------------------------------------
     SignatureType  type = 0;
     // Only Attach mode is supported; any other mode throws before anything is signed.
     switch (mode)
     {
        case AttachmentMode.Attach : type = SignatureType.Legacy2846FixedAttachment; break;
        default:
           throw new ArgumentException("E2846-11: CUBE attachment converter mode [" + mode + "] was not supported.");
     }
     var signer = new AttachmentSignatureConverter();
     // The ATID is the SHA-256 of the to-be-signed bytes, not those bytes themselves.
     var bs = signer.GetToBeSigned(type, a, p.ContentType, p.Index, p.ContentKey);
     return bs.ToSHA256();
   }
}
}
