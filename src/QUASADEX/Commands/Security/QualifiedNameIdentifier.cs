/*
 * Serialized key store identification holding a name; it shares KeyStoreToHtmlConverter with
 * KeyIdentifier and KeyStoreLocator.
 */
namespace QUASADEX.Commands.Security;

using Attributes;
using QUASADEX;

[SerializationSyntax(SyntaxIdentifier.KeyStoreIdentification)]
[HtmlConverter("KeyStoreToHtmlConverter")]
public class QualifiedNameIdentifier
    {
        public QualifiedNameIdentifier()
        {
        }

        public QualifiedNameIdentifier(string name)
        {
            this.Name = name;
        }

        public string Name;
    }
