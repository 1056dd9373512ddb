using System.Collections.Generic;

namespace Common.Html
{
    /// <summary>
    /// An HTML element as an <see cref="IHtmlWriter"/> begins it: its tag name and attributes.
    /// </summary>
    public abstract class HtmlElement
    {
        public abstract string TagName { get; }

        /// <summary>
        /// The css class; no class attribute is written when it is null.
        /// </summary>
        public string Class { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Attributes => GetAttributes();

        protected virtual IEnumerable<KeyValuePair<string, string>> GetAttributes()
        {
            if (Class != null)
                yield return new KeyValuePair<string, string>("class", Class);
        }
    }
}
