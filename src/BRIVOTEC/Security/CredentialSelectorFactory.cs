/*
 * Turns credentials and text into ICredentialSelector instances, and turns credentials into
 * CredentialSelectionParameters, the form that selectors are tested against. GetSelectorFor and
 * GetSelectionParameters dispatch on the runtime type of the argument, throwing
 * ArgumentNullException on null and ArgumentException for unsupported types. ParseSelector handles
 * the textual forms used in access control text.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Common;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.Selectors;

namespace BRIVOTEC.Security
{
    public static class CredentialSelectorFactory
    {
        /// <summary>
        /// Only a CubeNetPublicKeyInfo, which is matched by its key identifier, or an
        /// X509Certificate2 is accepted.
        /// </summary>
        public static ICredentialSelector GetSelectorFor (object argument)
        {
            switch (argument) {
                case CubeNetPublicKeyInfo pki:
                    return CreateSelector(pki);

                case X509Certificate2 cert:
                    return CreateSelector(cert);

                case null:
                    throw new ArgumentNullException(nameof(argument));

                default:
                    throw new ArgumentException("E5198-14: unable to create a credential " +
                        "selector from [" + argument.GetType().FullName + "].");
            }
        }

        public static ICredentialSelector CreateSelector (CubeNetPublicKeyInfo publickey)
        {
            return new KeyIdentifierCredentialSelector(publickey.KeyIdentifier);
        }

        public static ICredentialSelector CreateSelector (X509Certificate2 cert)
        {
            return new X509CredentialSelector(cert);
        }

        public static ICredentialSelector CreatePublicSelector (bool anonymous = false)
        {
            return new PublicCredentialSelector(anonymous);
        }

        public static ICredentialSelector CreateCertificateHashSelector (string certhash)
        {
            return new X509CertificateSelector(certhash);
        }

        public static ICredentialSelector CreateKeyIdentifierSelector (string keyid)
        {
            return new KeyIdentifierCredentialSelector(keyid);
        }

        public static ICredentialSelector CreateUserNameSelector (string username)
        {
            return new UserNameCredentialSelector(username);
        }

        /// <summary>
        /// This method accepts a different set of types from GetSelectorFor: an X509Certificate2 is
        /// not handled here and ends in the ArgumentException.
        /// </summary>
        public static CredentialSelectionParameters GetSelectionParameters (object argument)
        {
            CredentialSelectionParameters selpar = new CredentialSelectionParameters();

            switch (argument) {
                case CubeNetPublicKeyInfo pki:
                    selpar.KeyIdentifier = pki.KeyIdentifier;
                    // QualifiedName stays null when the key info carries no certificate, so only
                    // KeyIdentifier is filled.
                    selpar.QualifiedName = pki.KeyCertificate != null
                        ? CubeNetSecurityConverter.GetQualifiedUserName(pki.KeyCertificate)
                        : null;
                    break;

                // Existing parameters come back as the same instance and the fresh object is
                // dropped, which lets CubeNetACL pass its converted parameters on to a parent
                // list.
                case CredentialSelectionParameters selectionparams:
                    selpar = selectionparams;
                    break;

                // A certificate fills KeyIdentifier from its subject's public key and also fills
                // NetworkName, leaving QualifiedName unset.
                case CubeNetCertificate certificate:
                    selpar.KeyIdentifier = certificate.Subject.PublicKey.KeyIdentifier;
                    selpar.NetworkName = certificate.Subject.NetworkName;
                    break;

                case null:
                    throw new ArgumentNullException(nameof(argument));

                default:
                    throw new ArgumentException("E5198-16: unable to create credential " +
                        "parameters from [" + argument + ".");
            }

            return selpar;
        }
        /// <summary>
        /// The literals "public" and "anonymous" are tested first and are case-sensitive. Every
        /// other accepted form, an email name, a host name or a qualified user name, becomes a
        /// UserNameSelector, so text never yields a key identifier or certificate hash selector.
        /// Anything else throws NotSupportedException.
        /// </summary>
        public static ICredentialSelector ParseSelector (string argument)
        {
            ICredentialSelector selector;

            if (argument == "public")
                selector = CreatePublicSelector();
            else if (argument == "anonymous")
                selector = CreatePublicSelector(true);
            else if (NameValidation.ValidateEmailName(argument))
                selector = CreateUserNameSelector(argument);
            else if (NameValidation.ValidateHostName(argument))
                selector = CreateUserNameSelector(argument);
            else if (IsQualifiedUserName(argument))
                selector = CreateUserNameSelector(argument);
            else
                throw new NotSupportedException("E5260-02: selector argument " + argument.Quote() + " was not supported.");

            return selector;
        }

        private static bool IsQualifiedUserName (string argument)
        {
            // The pattern is word characters and dots, one slash, then uppercase letters or
            // digits: "svc.node/7F3A" matches and "svc.node/7f3a" does not.
            var ex = new System.Text.RegularExpressions.Regex("^([\\w\\.]+)/([0-9A-Z]+)$");

            return ex.IsMatch(argument);
        }
    }
}
