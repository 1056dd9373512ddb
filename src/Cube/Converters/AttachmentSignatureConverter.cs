/*
 * Produces the bytes to be signed for an attachment from its anchor, content type, index and
 * content key. It uses one of three layouts, chosen by signature type. Both GetToBeSigned
 * overloads end in the enum-typed one, whose switch hands the 1777 types, the 2846 types and the
 * default fixed type to separate private builders. The builders keep no state between calls.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using Cube.Interface;

using System.Text;
using Common;
#endregion

namespace Cube.Converters
{
   /// <summary>
   /// This class converts a set of arbitrary arguments which logically
   /// belong to an attachment, into their canonical signed representation,
   /// or ToBeSigned (TBS).
   /// </summary>
   /// <remarks>
   /// Please refer to the CUBE Spec for a description of
   /// the signature process.
   /// </remarks>
   public class AttachmentSignatureConverter
   {
      // ---------------------------------------------------------------------
      // The ToBeSigned data returned is *not* the final identifier.  The
      // result must be hashed (SHA-256) to convert it to the final ATID format.
      // ---------------------------------------------------------------------
      public byte[] GetToBeSigned(int asignaturetype, byte[] anchor, string contenttype, string index, byte[] contentkey)
      { SignatureType signaturetype = (SignatureType)asignaturetype;
            // The int is cast without a range check, so a number that matches no handled member
            // throws NotSupportedException in the switch below.
            return GetToBeSigned(signaturetype, anchor, contenttype, index, contentkey);
      }

      // ---------------------------------------------------------------------
      public byte[] GetToBeSigned(SignatureType signaturetype, byte[] anchor, string contenttype, string index, byte[] contentkey)
      {
         // attachment signature type:
         // --------------------------
         switch (signaturetype)
         {
            case SignatureType.includekey:
            case SignatureType.moveable:
                 return GetLegacy1777ToBeSigned(signaturetype, anchor, contenttype, index, contentkey);
            case SignatureType.Legacy2846FixedAttachment:
            case SignatureType.Legacy2846MovableAttachment:
                 return GetLegacy2846ToBeSigned(signaturetype, anchor, contenttype, index, contentkey);
            case SignatureType.DefaultFixedAttachment:
                 return GetDefaultToBeSigned(signaturetype, anchor, contenttype, index, contentkey);
            default:
                 throw new NotSupportedException("E2871-04: CUBE attachment signature-type " + signaturetype + " was not supported.");
         }
      }

      /// <summary>
      /// Joins the fields with ':' into one UTF-8 string: a fixed prefix, the signature type's
      /// numeric value, the anchor and content key in Base32, the content type, and the index. The
      /// index is added only when it has non-whitespace text, so a null, empty or blank index all
      /// give the same bytes.
      /// </summary>
      private byte[] GetDefaultToBeSigned(SignatureType signaturetype, byte[] anchor, string contenttype, string index, byte[] contentkey)
      { bool include_anchor = true;

        var names = new List<string>();
        names.Add("cube:attachment:signature:2846");
        names.Add(((int)signaturetype).ToString());
        // include_anchor is fixed at true, so this layout always carries the anchor.
        if (include_anchor) names.Add(anchor.ToBase32());
        names.Add(contenttype);
        names.Add(contentkey.ToBase32());
        if ( !string.IsNullOrWhiteSpace(index)) names.Add(index);

        return names.ToSeparatorList(":").ToUTF8();
      }

      /// <summary>
      /// Here the fields are raw bytes rather than text. BinaryWriter.Write(string) emits a length
      /// prefix and then the UTF-8 text, Write(char) emits ':' as one byte, and Write(byte[]) emits
      /// the array with no length.
      /// </summary>
      private byte[] GetLegacy2846ToBeSigned(SignatureType signaturetype, byte[] anchor, string contenttype, string index, byte[] contentkey)
      {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            { var encoding = UTF8Encoding.UTF8;

            string legacytype;
            switch (signaturetype)
            {
                case SignatureType.Legacy2846FixedAttachment:
                    legacytype = "FixedAttachment";
                    break;
                case SignatureType.Legacy2846MovableAttachment:
                    legacytype = "MovableAttachment";
                    break;
                default:
                    throw new ArgumentException("E2846-14: bad signature type [" + signaturetype + "].");
            }
            writer.Write("quasadex:AttachmentSignature:" + legacytype + ":");
            // Only the fixed type writes the anchor; the movable type leaves it out but keeps the
            // ':' after it, so the prefix is followed directly by that separator.
            if (signaturetype == SignatureType.Legacy2846FixedAttachment)
                writer.Write(anchor);

            writer.Write(':');
            // A null content type or index writes nothing, but its separator still follows, so
            // null and an empty string encode the same.
            if (contenttype != null)
                writer.Write(encoding.GetBytes(contenttype));
            writer.Write(':');
            if (index != null)
                writer.Write(encoding.GetBytes(index ));
            writer.Write(':');
            writer.Write(contentkey);
            writer.Flush();
            return stream.ToArray();
        }
      }

      /// <summary>
      /// Concatenates the raw fields with no separators or lengths: the anchor only for includekey,
      /// then the UTF-8 content type and index when not null, then the content key.
      /// </summary>
      private byte[] GetLegacy1777ToBeSigned(SignatureType type, byte[] anchor, string contenttype, string index, byte[] contentkey)
      {
        MemoryStream output = new MemoryStream();

        if (type == SignatureType.includekey)
          output.Write(anchor);

        if (contenttype != null)
          output.Write(contenttype.ToUTF8());

        if (index != null)
          output.Write(index.ToUTF8());

        output.Write(contentkey);
        return output.ToArray();
      }
   }
}
