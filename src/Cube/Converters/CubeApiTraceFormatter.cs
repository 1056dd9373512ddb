/*
 * Formats a HeadResult as multi-line diagnostic text: a "HEAD:" header, then one label/value line
 * per field with the label left-aligned in a 20-character column. When retention infos or storage
 * bindings are present, their own ToDebugString output follows their label line with a deeper
 * four-space indent, so the nested blocks sit under the field they belong to.
 */
using System.Linq;
using System.Text;

using Cube.Interface;
using Cube.Interface.Consensus;

namespace Cube.Converters
{
    public static class CubeApiTraceFormatter
    {
        /* ---------------------------------------------------------------------
         *  ToDebugString
         * ---------------------------------------------------------------------
         *  Formats the argument into a diagnostic string that describes it,
         *  which can be written to diagnostic output.
         * -------------------------------------------------------------------*/
        public static string ToDebugString(this HeadResult result)
        {
            var builder = new StringBuilder();

            builder.AppendLine("HEAD:");
            // Each field line is two spaces, the label padded to 20 characters, a colon and the
            // value; a null value prints as nothing after the colon.
            builder.AppendFormat("  {0,-20}: {1}\n", "Retained", result.Retained);
            builder.AppendFormat("  {0,-20}: {1}\n", "HasData", result.HasData);
            builder.AppendFormat("  {0,-20}: {1}\n", "LastAttachment", result.LastAttachment);
            builder.AppendFormat("  {0,-20}: {1}\n", "Size", result.Size);
            // This line prints only the count; when RetentionInfos is null, the null-conditional
            // Length is null and the value part stays empty.
            builder.AppendFormat("  {0,-20}: {1}\n", "RetentionInfos", result.RetentionInfos?.Length);

            if (result.RetentionInfos != null)
                builder.Append(result.RetentionInfos.ToDebugString("    "));

            // Storage bindings are shown as the word "present" or an empty value, and their
            // details follow only in the nested block below.
            builder.AppendFormat("  {0,-20}: {1}\n", "StorageBindings", result.StorageBindings != null ? "present" : "");

            if (result.StorageBindings != null)
                builder.Append(result.StorageBindings.ToDebugString("    "));

            builder.AppendFormat("  {0,-20}: {1}\n", "ReplicationData", result.ReplicationData);
            builder.AppendFormat("  {0,-20}: {1}\n", "PAModified", result.PAModified);

            return builder.ToString();
        }
    }
}
