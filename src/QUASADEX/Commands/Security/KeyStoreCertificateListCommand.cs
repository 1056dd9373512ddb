/*
 * Lists certificates from an optional asset source; when no asset is given, Source stays null.
 */
using Common;

namespace QUASADEX.Commands.Security;

[SyntaxSpecification(@"
        [ 
            asset . Source = Translate($) . 
        ] 
    ")]
public class KeyStoreCertificateListCommand : KeyStoreCommand
    {
        public object Source;
    }
