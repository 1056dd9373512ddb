/*
 * Parses a certificate request: a required subscriber expression comes first. It is followed by
 * optional clauses, in any order, that set the authority, key store, store kind and requested
 * class.
 */
namespace QUASADEX.Commands.Security;

using Commands.Identity.Locators;
using Common;
using Identity;

[SyntaxSpecification(@"
        ExpressionSyntax . SubscriberName = $ .
        {
            AUTHORITY 
            (
                general-string . Authority = $ .
            |
                identifier-with-suffix . Authority = Translate($) .
            )
        |
            ON identifier-with-suffix . KeyStore = Translate($) .
        |
            AS identifier-with-suffix . RequestingIdentity = Translate($) .
        |
            FOR 
            (
                DEVICE . SetDeviceStoreKind() .
            |
                TEMPORARY . SetTemporaryStoreKind() . 
            )
        |
            CLASS LabelSyntax . RequestedClass = $ .
        }
    ")]
    public class CertificateRequestCommand : CertificateCommand, ICommandWithResult
    {
        public object KeyStore;
        public object SubscriberName;
        /// <summary>
        /// Authority holds either a raw general-string or a translated identifier, depending on
        /// which AUTHORITY form matched.
        /// </summary>
        public object Authority;
        public object HostIdentity;
        /// <summary>
        /// StoreKind stays null unless a FOR clause appears. Each call replaces the previous
        /// object, so FOR DEVICE followed by FOR TEMPORARY leaves a TemporaryKeyStoreSpecifier.
        /// </summary>
        public KeyStoreSpecifier StoreKind;
        public bool WithStatus;
        public CertificateRequestActivationOptions ActivationOptions;
        public object RequestedClass;

        private void SetDeviceStoreKind()
        {
            this.StoreKind = new DeviceKeyStoreSpecifier();
        }

        private void SetTemporaryStoreKind()
        {
            this.StoreKind = new TemporaryKeyStoreSpecifier();
        }
    }
