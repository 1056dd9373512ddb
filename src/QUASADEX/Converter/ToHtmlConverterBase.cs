/*
 * Base for converters that render records as HTML. It supplies default record-source options, with
 * the title suppressed and the header shown, which subclasses may override. It also offers a
 * helper that writes a value through the result writer's HTML writer, and a span that marks an
 * instance with a tooltip built from its binary identifier.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using Common;
using Common.Html.Elements;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Converter
{
    public abstract class ToHtmlConverterBase : IRecordSourceConverterOptions
    {
        public virtual bool SuppressTitle
        {
            get { return true; }
        }

        public virtual bool SuppressHeader
        {
            get { return false; }
        }

        /// <summary>
        /// A space is written first in both cases. Strings go straight to the IHtmlWriter as HTML
        /// fragments, while any other value goes through output.Write.
        /// </summary>
        protected static void WritePossiblyHTMLString(IResultWriter output, object item)
        {
            IHtmlWriter writer;
            output.GetService(out writer);
            writer.WriteSpace();

            var s = item as string;
            if (s != null)
            {
                writer.Write(s, HtmlTextKind.Fragment);
            }
            else
            {
                output.Write(item);
            }
            return;
        }

        protected class InstanceIndication : Span
        {
            private readonly BinaryIdentifier _id;

            public InstanceIndication(BinaryIdentifier id)
            {
                Class = "InstanceIndication";
                _id = id;
            }

            #region attributes

            /// <summary>
            /// Adds a title attribute to the base span attributes; the digest text is computed
            /// again on each call.
            /// </summary>
            protected override IEnumerable<KeyValuePair<string, string>> GetAttributes()
            {
                return base.GetAttributes().Concat(new[]
                {
                    new KeyValuePair<string, string>("title", MakeTitle())
                });
            }

            #endregion

            #region helpers

            private string MakeTitle()
            {
                // The tooltip text is DigestFormatter.To20String applied to the identifier's raw
                // Data.
                return DigestFormatter.To20String(_id.Data);
            }

            #endregion
        }
    }
}
