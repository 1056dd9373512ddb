/*
 * Abstract base for publication elements with a single Content value, which subclasses set as a
 * string, a token or a plain-text expression.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.ContentTypes.Text;

namespace QUASADEX.Commands.Publication.Abstract
{
    public abstract class PublicationContentElement : PublicationElement
    {
        [SerializationSyntax(1)]
        public object Content;

        /// <summary>
        /// A null Content adds nothing between the parentheses, giving for example
        /// PublicationTextElement().
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name + "(" + (this.Content != null ? this.Content.ToString() : null) + ")";
        }

        protected void SetContentString(string s)
        {
            this.Content = s;
        }

        protected void SetContentToken(object token)
        {
            this.Content = token;
        }

        /// <summary>
        /// Wraps the expression in a StringContentSpecifier marked as plain text instead of storing
        /// it directly.
        /// </summary>
        protected void SetContentExpression(object content)
        {
            this.Content = new StringContentSpecifier
                     {
                         Expression = content,
                         ContentType = new PlainTextContentType()
                     };
        }
    }
}
