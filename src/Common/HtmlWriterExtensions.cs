using System.IO;
using System.Xml.Schema;
using System.Xml.Xsl;
using Common.Html;
using Common.Html.Elements;

namespace Common
{
    /// <summary> 
    /// Html Output Helpers. This static class extends <see cref="IHtmlWriter"/> interface.
    /// </summary>
    public static class HtmlWriterExtensions
    {
        /// <summary>
        /// Cheks whether writer is section support.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/></param>
        /// <returns>True if writer supports sections, false otherwise.</returns>
        public static bool IsSectionSupported(this IHtmlWriter writer) 
            => (writer as IHtmlWriterShape)?.SupportShape(new HtmlSectionShape())??false;

        /// <summary>
        /// Writes internalized text snippet as paragraph.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="itag">Internal tag, string.</param>
        public static void WriteParagraphIText(this IHtmlWriter writer, string itag)
        {
            // Disposing the container closes the paragraph even if the write throws.
            using (writer.Start(new Paragraph()))
                writer.Write(itag, HtmlTextKind.itext);
        }

        /// <summary>
        /// Writes a string as paragraph.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="text">Text, string.</param>
        public static void WriteParagraphText(this IHtmlWriter writer, string text)
        {
            using (writer.Start(new Paragraph()))
                writer.Write(text, HtmlTextKind.plain);
        }

        /// <summary>
        /// Writes a string as heading.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="text">Text, string.</param>
        /// <param name="tkind"><see cref="HtmlTextKind"/>.</param>
        public static void WriteHeadingText(this IHtmlWriter writer, string text, HtmlTextKind tkind=HtmlTextKind.plain)
        {
            using (writer.Start(new Heading()))
                writer.Write(text, tkind);
        }

        /// <summary>
        /// Writes internal tag as heading.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="itext">Internal tag, string.</param>
        public static void WriteHeading(this IHtmlWriter writer, string itext)
        {
            // Same as starting the element through the writer, since Start builds this same
            // container.
            using (new HtmlContainer(writer,new Heading()))
                writer.Write(itext, HtmlTextKind.itext);
        }

        /// <summary>
        /// Writes space as plain text.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        public static void WriteSpace(this IHtmlWriter writer)
        {
            writer.Write(" ", HtmlTextKind.plain);
        }

        /// <summary>
        /// Writes line break.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        public static void WriteLineBreak(this IHtmlWriter writer)
        { 
            // The empty block opens and at once closes the element, writing a single line break.
            using (writer.Start(new LineBreak()))
            {}
        }

        /// <summary>
        /// Starts any html element with proper open/close brackers.
        /// </summary>
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="e"><see cref="HtmlElement"/> to start.</param>
        /// <returns>Container <see cref="HtmlContainer"/> object that dispose will close</returns>
        public static HtmlContainer Start ( this IHtmlWriter writer, HtmlElement e)
        { 
            return new HtmlContainer(writer, e);
        }

        /// <summary>
        /// Starts an element that is data binding context.
        /// </summary>
        /// Data context provides path translations.
        /// 
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="uri">Path in the context's scope.</param>
        /// <param name="e"><see cref="HtmlElement"/> to start.</param>
        /// <returns>Container <see cref="HtmlContainer"/> object that dispose will close</returns>
        public static HtmlContainer StartDataContext ( this IHtmlWriter writer, string uri, HtmlElement e )
        {
            // The element is wrapped so that paths written inside it resolve relative to uri.
            return writer.Start(new DataContextElement(uri, e));
        }

        /// <summary>
        /// Starts a section that is a data binding context.
        /// </summary>
        /// Data context provides path translations.
        /// 
        /// <param name="writer"><see cref="IHtmlWriter"/>.</param>
        /// <param name="uri">Path in the context's scope.</param>
        /// <param name="cssclass">Optional css class.</param>
        /// <returns>Container <see cref="HtmlContainer"/> object that dispose will close</returns>
        public static HtmlContainer StartDataContextSection ( this IHtmlWriter writer, string uri, string cssclass )
        {
            // Null cssclass is passed on to the section as is.
            return writer.Start(new DataContextElement(uri, new Section{Class=cssclass}));
        }
    }
}
