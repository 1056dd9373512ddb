using System.Collections.Generic;
using System.Linq;

namespace Common.Html.Elements
{
    /// <summary>
    /// Wraps an element so that it carries a data context: paths written inside it are relative
    /// to the context's uri, which the element holds in its data-context attribute.
    /// </summary>
    public class DataContextElement : HtmlElement
    {
        private readonly HtmlElement _element;

        public DataContextElement(string uri, HtmlElement element)
        {
            Uri = uri;
            _element = element;
        }

        public string Uri { get; }

        public override string TagName => _element.TagName;

        protected override IEnumerable<KeyValuePair<string, string>> GetAttributes()
        {
            return _element.Attributes.Concat(new[] { new KeyValuePair<string, string>("data-context", Uri) });
        }
    }
}
