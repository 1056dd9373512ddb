using System;

namespace Common.Html
{
    /// <summary>
    /// Begins an element on a writer and ends it when disposed.
    /// </summary>
    public class HtmlContainer : IDisposable
    {
        private readonly IHtmlWriter _writer;
        private readonly HtmlElement _element;

        public HtmlContainer(IHtmlWriter writer, HtmlElement element)
        {
            _writer = writer;
            _element = element;
            writer.Begin(element);
        }

        public void Dispose() => _writer.End(_element);
    }
}
