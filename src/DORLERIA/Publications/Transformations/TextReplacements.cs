/*
 * Rewrites text content by replacing each ${name} token with the value the transformation context
 * returns for that name, leaving unknown tokens as they are. The whole source is decoded into
 * memory, rewritten, encoded into a buffer and then copied to the destination.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using DORLERIA.Publications.Transformations.Abstract;
using Common;

namespace DORLERIA.Publications.Transformations
{
    internal class TextReplacements : ContentTransformation
    {
        /// <summary>
        /// \w+ allows only letters, digits and underscore, so ${a-b} and ${} are left untouched.
        /// </summary>
        private static readonly Regex PropertyPattern = new Regex(@"\$\{(\w+)\}");

        public override async Task Transform(ITransformationContext context, Stream source, Stream destination)
        {
            // Disposing the reader also closes the source stream.
            using (var reader = new System.IO.StreamReader(source, new UTF8Encoding(false)))
            {
                using (var buffer = new MemoryStream())
                {
                    var input = reader.ReadToEnd();
                    // A byte order mark is written only where the source had one: the reader
                    // reports it as an encoding that writes it.
                    using (var writer = new System.IO.StreamWriter(buffer, reader.CurrentEncoding))
                    {
                        var output = this.ApplyReplacements(context, input);

                        writer.Write(output);
                        writer.Flush();

                        // Rewind after writing, or CopyToAsync would copy nothing.
                        buffer.Position = 0;
                        await buffer.CopyToAsync(destination);
                    }
                }
            }
        }

        private string ApplyReplacements(ITransformationContext context, string argument)
        {
            // A single pass: inserted values aren't scanned again, so a value containing ${x} is
            // kept literally. Example: "Hi ${user}" with user = "Ann" gives "Hi Ann".
            return PropertyPattern.Replace(
                argument,
                m => this.EvaluateReplacement(context, m.Groups[1].Value, m.Value));
        }

        private string EvaluateReplacement(ITransformationContext context, string propname, string original)
        {
            var value = context.GetProperty(propname);

            if (value != null)
            {
                return value;
            }
            else
            {
                Warning(true, "E4425-04: text replacement property " + propname.Quote() + " was not supported.");

                // Returning the whole token, e.g. ${missing}, leaves unresolved names visible in
                // the output.
                return original;
            }
        }
    }
}
