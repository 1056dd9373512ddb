// ==========================================================================
// CUBE.Server.BulkDataTraceFormatter.cs
// ==========================================================================
namespace Cube.Converters
{
   using System;
   using System.Linq;
   using System.Text;
   using Interface.Bulk;
   using Cube.Converters;
   using Interface;
   using Interface.Network;
   using Interface.Consensus;
   using System.Collections.Generic;
   using Common;

   /// <summary>
/// Debug implementations for trace display of some CUBE interface types.
/// </summary>
public static class BulkDataTraceFormatter
{
   // ---------------------------------------------------------------------
   // retention bulk container
   public static string ToDebugString(this RetentionBulkContainer bc, string prefix=null)
   { var result = new StringBuilder();
       // Missing records count as zero and print only the header line.
       var rs = bc.Records ?? new RetentionBulkRecord[]{};
       // The header holds the runtime type name and the record count. The records follow, one line
       // each, with the caller's prefix; a null prefix adds nothing to the lines.
       result.AppendLine($"{bc.GetType().Name.SQLIDQuote()} {rs.Length} record(s)");
       ToBuffer(result, rs, prefix);
       return result.ToString();
   }

   // ---------------------------------------------------------------------
   // attachment bulk container
   public static string ToDebugString(this AttachmentBulkContainer bc)
   { var prefix = "";
     var result = new StringBuilder();
     var rs     = bc.Records          ?? new AttachmentBulkRecord[] {};
     // Both null-conditionals fall back to an empty array, so a missing retention container and a
     // container with no records both count as zero.
     var rts    = bc.ContentRetention?.Records  ?? new RetentionBulkRecord[] {};

     // The header spans two lines, and the container-level retention records print right after it,
     // indented two spaces, before any attachment line.
     result.AppendLine($"{bc.GetType().Name.SQLIDQuote()}\n{ bc.AnchorKey.To7String()} {rs.Length} attachment record(s), {rts.Length} retention record(s):");
       ToBuffer(result, rts, "  ");
       foreach (var r in rs)
       { var atid = AttachmentIdentifierConverter.GetATID(bc.AnchorKey, r, AttachmentMode.Attach);
          result.Append($"{prefix}  ");
          // A default DeleteTime means the record is still attached.
          result.Append(r.DeleteTime==default(DateTime) ? "ATTACH" : "DETACH");
          // Content type is left-aligned in 20 columns. The cast to object lets ?? choose between
          // a boxed count and the text, so a null Retentions or Records prints "(no retentions)"
          // instead of a number.
          result.AppendFormat(" {0} {1} {2,-20} {3} {4}",
             atid.To7String(),
             r.ContentKey.To7String(),
             r.ContentType,
             TimeToString(r.UpdateTime),
             (object)r.Retentions?.Records?.Length??"(no retentions)");
         result.AppendLine();
         // Nested retentions and signatures go four spaces deep under their attachment line. Each
         // list is checked first because these ToBuffer overloads do not accept null.
         if ( r.Retentions?.Records!=null) ToBuffer(result, r.Retentions.Records,$"{prefix}    ");
         if ( r.Signatures!=null) ToBuffer(result, r.Signatures,$"{prefix}    ");
     }
     return result.ToString();
   }

   public static string ToDebugString(this IDataStorageBinding binding, string prefix=null)
   { var result = new StringBuilder();
       // The single binding is wrapped in a one-element array so it uses the shared list
       // formatter.
       ToBuffer(result, new[]{binding},prefix);
       return result.ToString();
   }

   public static string ToDebugString(this IEnumerable<IDataStorageBinding> bindings, string prefix=null)
   { var result = new StringBuilder();
       ToBuffer(result, bindings,prefix);
       return result.ToString();
   }
   public static string ToDebugString(this IEnumerable<RetentionInfo> infos, string prefix = null)
   {
       var result = new StringBuilder();
       // Unlike the binding overloads, a null infos sequence is not replaced here, so the foreach
       // in ToBuffer throws.
       ToBuffer(result, infos, prefix);
       return result.ToString();
   }


   private static string TimeToString(DateTime t)
   {
       // Times print as raw ticks so trace lines sort and compare exactly.
       return t.Ticks.ToString();
   }

   /// <summary>
   /// This overload serves the long Generation values in retention lines, which print in decimal.
   /// </summary>
   private static string TimeToString(long t)
   {
       return t.ToString();
   }


   private static void ToBuffer(StringBuilder buffer, IEnumerable<RetentionBulkRecord> records, string prefix="")
   {
       // A null records argument throws; callers pass an empty array or check for null first.
       foreach (var r in records)
       {
           // Fixed-width line: PAID, QR padded to 22, an "R" marker only for History disposition
           // (otherwise a blank), then the generation.
           buffer.AppendLine(prefix + "RETENTION " + DigestFormatter.To7String(r.PAID)+" "+r.QR.ToString().PadRight(22)+" "+(r.Disposition==RetentionDisposition.History?"R":" ")+" "+ TimeToString(r.Generation));
       }
   }

    private static void ToBuffer(StringBuilder buffer, IEnumerable<RetentionInfo> records, string prefix = "")
    {
        foreach (var r in records)
        {
            // Same layout as the bulk retention line, but with no disposition column.
            buffer.AppendLine(prefix + "RETENTION " + DigestFormatter.To7String(r.PolicyKey) + " " + r.QR.ToString().PadRight(22) + " " + TimeToString(r.Generation));
        }
    }

   private static void ToBuffer(StringBuilder buffer, IEnumerable<AttachmentSignature> signatures, string prefix="")
   {
       foreach (var r in signatures)
       {
           // The numeric SignatureType is cast to the enum and padded to 33; a value with no enum
           // member prints as its number.
           buffer.AppendLine(prefix + "SIGNATURE " + ((SignatureType)r.SignatureType).ToString().PadRight(33)+" "+ r.Signer);
       }
   }

   private static void ToBuffer(StringBuilder buffer, IEnumerable<IDataStorageBinding> bindings, string prefix="")
   {
      // A null binding list prints nothing.
      foreach (var b in (bindings??new IDataStorageBinding[]{}) )
      {
         buffer.Append($"{prefix}[{b.GetType().Name}] ");
         // Flags print as four hex digits, so unavailable groups show as 8000.
         buffer.Append(((int)b.Flags).ToString("X4"));
         buffer.Append(" ");
         // Binding generations print through EncodeBase36, not the decimal form used for retention
         // generations.
         buffer.Append(b.Generation.EncodeBase36());
         buffer.Append(" ");
         // Locations is enumerated here, so a deferred Locations query, such as the one from
         // GetActiveBindings, runs at this point.
         buffer.Append( b.Locations.Select(e=>e.To7String()).ToSeparatorList() );
         buffer.AppendLine();
      }
   }
}


}
