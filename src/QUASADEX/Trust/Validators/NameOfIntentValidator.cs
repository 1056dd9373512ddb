/*
 * Checks the subject's certificate for name trust, regardless of the intent passed. A principal
 * subject whose certificate qualifies gets an indifferent result, which leaves the decision to
 * later stages. Any other subject is rejected, so this validator can block a subject but never
 * accept one.
 */
using Common;
using QUASADEX.Converter;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Statements;
using Security;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.Certificates;

namespace QUASADEX.Trust.Validators
{
    // Subject may pass a domain intent to us to perform an assertion of domain

    internal class NameOfIntentValidator : TrustIntentValidator
    {
        public override ResolutionStatement Validate(ITrustCollection tc, Subject subject, object intent)
        {
            ResolutionStatement result;

            var ks = subject as PrincipalSubject;

            var handle = ks?.Principal as IPrincipalHandle;

            if (handle != null)
            {
                // must be a primary or self-signed ECI certificate

                if (IsCertificateEligibleForNameTrust(handle))
                {
                    result = new IndifferentStatement();
                }
                else
                {
                    Warning("W2577-06: name intent validator did not accept subject [" + subject + "].");

                    result = new RejectStatement(this);
                }
            }
            else
            {
                // Subjects that are not principal subjects with a principal handle are rejected
                // without a warning.
                result = new RejectStatement(this);
            }

            return result;
        }

        /// <summary>
        /// Eligible means an ECI certificate that is either self-signed or of the primary class. A
        /// certificate that is not ECI, or a missing one, is not eligible and logs a warning.
        /// </summary>
        private bool IsCertificateEligibleForNameTrust(IPrincipalHandle handle)
        {
            var result = false;

            var certificate = handle.Certificate as IECICertificate;

            if (certificate != null)
            {
                if (certificate.IsSelfSigned)
                {
                    result = true;
                }
                else
                {
                    // The class is consulted only for certificates that are not self-signed.
                    var cc = certificate.GetCertificateClass();

                    result = cc == ECICertificateClass.primary;

                    if (!result)
                    {
                        Warning("W2577-08: NIV expected primary certificate found " + cc + " instead.");
                    }
                }
            }
            else
            {
                Warning("W2577-07: NIV expected ECI certificate.");
            }

            return result;
        }
    }
}
