/*
 * Serialized record with one untyped Reason in slot 1, rendered by SessionStatusToHtmlConverter.
 */
using QUASADEX.Attributes;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionTerminatorTag)]
    [HtmlConverter("SessionStatusToHtmlConverter")]
    public class SessionTerminator
    {
        [SerializationSyntax(1)]
        public object Reason;
    }
}
