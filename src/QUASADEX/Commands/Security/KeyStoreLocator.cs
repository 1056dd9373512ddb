/*
 * Sealed record naming a key store, its specifier kind and its location, shown through
 * KeyStoreToHtmlConverter.
 */
namespace QUASADEX.Commands.Security;

using Attributes;

[HtmlConverter("KeyStoreToHtmlConverter")]
public sealed class KeyStoreLocator
    {
        public string Name;
        public KeyStoreSpecifier Kind;
        public object Location;
    }
