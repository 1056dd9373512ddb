/*
 * Parsed form of a comma-separated list of keys, each of which may carry a value. The entries are
 * kept as key-value pairs in source order.
 */
namespace QUASADEX.Language.Syntax
{
    using Attributes;
    using Common;

    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// AddKey always runs before the optional SetValue, so a key written without '=' keeps a null
    /// value.
    /// </summary>
    [SyntaxSpecification(@"
        Element = 
        general-string . AddKey($) .
        [
            '='
            (
                LabelSyntax . SetValue($) .
            |
                PROTECTED IProtectedValue . SetValue($) .
            |
                EVALUATE IEvaluateCommand . SetValue($) .
            )
        ]
        ;

        Element { ',' Element }
    ")]
    [HtmlConverter("CommonSyntaxToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.KeyValueDictionarySyntax)]
    public class NameValueDictionarySyntax
    {
        [SerializationSyntax(1L)]
        public List<KeyValuePairSyntax> Pairs = new List<KeyValuePairSyntax>();

        public NameValueDictionarySyntax WithPair(string key, object value)
        {
            // Returns this so pairs can be chained, and a duplicate key is kept as a separate
            // entry, not merged.
            Pairs.Add(new KeyValuePairSyntax(key, value));

            return this;
        }
        private void AddKey(string key)
        {
            Pairs.Add(new KeyValuePairSyntax(key, null));
        }
        private void SetValue(object value)
        {
            // Assigns to the pair added by the most recent AddKey; with no pairs, Last() throws
            // InvalidOperationException.
            Pairs.Last().Value = value;
        }
    }
}
