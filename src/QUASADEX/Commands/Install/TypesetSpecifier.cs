/*
 * Describes a type set recursively: an identifier, nested component type sets, and the collection
 * of types it contains.
 */
using QUASADEX.Attributes; 
using Language = QUASADEX.Language;
using Common;

namespace QUASADEX.Commands.Install
{
    [HtmlConverter("TypeSetToHtmlConverter")]
    public class TypeSetSpecifier
    {
        public string Identifier;
        public TypeSetSpecifier[] Components;
        public ComponentResultCollection Types;
    }
}
