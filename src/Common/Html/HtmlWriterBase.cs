namespace Common.Html
{
    /// <summary>
    /// Base of the HTML writers: turns the writer calls into emits of the output format, and
    /// flushes the output when the outermost element is closed.
    /// </summary>
    public abstract class HtmlWriterBase : IHtmlWriter
    {
        public void Begin(HtmlElement element) => EmitBeginElement(element);

        public void End(HtmlElement element)
        {
            if (EmitEndElement(element))
                EmitFlush();
        }

        public void Write(string text, HtmlTextKind kind)
        {
            if (kind == HtmlTextKind.Fragment)
                EmitRaw(text);
            else
                EmitText(text);
        }

        protected abstract void EmitBeginElement(HtmlElement element);

        /// <summary>
        /// Ends the element; returns true when it was the outermost one.
        /// </summary>
        protected abstract bool EmitEndElement(HtmlElement element);

        protected abstract void EmitFlush();

        protected abstract void EmitText(string text);

        protected abstract void EmitRaw(string text);
    }
}
