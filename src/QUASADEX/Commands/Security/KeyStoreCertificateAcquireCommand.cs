/*
 * Key store command holding host and caller identities and a collection identity locator, with no
 * grammar attribute.
 */
namespace QUASADEX.Commands.Security;

using Commands.Identity.Locators;

public class KeyStoreCertificateAcquireCommand : KeyStoreCommand
    {
        public object HostIdentity;
        public object CallerIdentity;
        public CollectionIdentityLocator Locator;
    }
