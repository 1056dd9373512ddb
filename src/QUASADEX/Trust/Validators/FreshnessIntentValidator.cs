/*
 * Decides freshness intents from the subject's certificate status permission. A fresh certificate
 * status accepts, and any other certificate status rejects; both results carry the status
 * statement as an argument. Missing, empty or unexpected statements leave the result indifferent,
 * and the unexpected ones also log a warning.
 */
using System;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Statements;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Extensions;

namespace QUASADEX.Trust.Validators
{
    // Verifies that the subject is qualified for the intent that it was delegated to
    // on account that it has an outstanding fresh certificate status.

    internal class FreshnessIntentValidator : TrustIntentValidator
    {
        public override ResolutionStatement Validate(ITrustCollection c, Subject subject, object intent)
        {
            var result = default(ResolutionStatement);

            // Only freshness intents belong here; any other intent throws, because this validator
            // is not responsible for it.
            if (intent is Freshness)
            {
                TrustStatement v;

                // The permission is looked up by the CertificateStatus type itself, not by a
                // particular status value.
                if (subject.TryGetPermission(typeof (CertificateStatus), out v))
                {
                    var q = v as IntentTrustStatement;

                    if (q != null)
                    {
                        if (q.Intent is CertificateStatus)
                        {
                            // CertificateFresh is checked inside the CertificateStatus test, so a
                            // statement with any other status type is rejected rather than
                            // ignored.
                            if (q.Intent is CertificateFresh)
                            {
                                result = new AcceptStatement(this).WithArgument(q);
                            }
                            else
                            {
                                result = new RejectStatement(this).WithArgument(q);
                            }
                        }
                        else
                        {
                            Warning("W2580-13: FIV certificate status [" + q.Intent + "] was not expected.");
                        }
                    }
                    else if (v is EmptyTrustStatement)
                    {
                        // shhh
                    }
                    else
                    {
                        Warning("W2580-12: FIV statement [" + v + "] was not handled.");
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("E2165-55: trust validator [" + this + "] is not responsible for [" + intent + "].");
            }

            // Every path that made no decision ends here, so the method never returns null.
            if (result == null)
            {
                result = new IndifferentStatement();
            }

            return result;
        }
    }
}
