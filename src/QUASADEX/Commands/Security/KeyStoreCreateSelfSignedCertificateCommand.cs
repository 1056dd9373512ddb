/*
 * Parses a self-signed certificate request: a required primary name string, then an optional STORE
 * identifier translated into KeyStore. The grammar has no clause for KeyLabel.
 */
namespace QUASADEX.Commands.Security;

using Common;
using Interfaces;

[SyntaxSpecification(@"
        general-string . PrimaryName = $ .
        [ 
            STORE identifier-with-suffix . KeyStore = Translate($) .
        ]
    ")]
    public class KeyStoreCreateSelfSignedCertificateCommand : KeyStoreCommand, ICommandWithCertificateResult
    {
        public object KeyStore;
        public string PrimaryName;
        public string KeyLabel;
    }
