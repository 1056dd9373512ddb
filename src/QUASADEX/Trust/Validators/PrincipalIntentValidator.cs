/*
 * Accepts an AcceptPrincipal intent when two conditions hold. The subject must be a principal
 * handle, and the collection must be in the Interrogation group and hold an explicit statement for
 * the subject's key that asserts operator or domain authority. Every other case returns null,
 * which Compute's evaluation step turns into an indifferent result.
 */
using System.Linq;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Statements;
using QUASADEX.Extensions;

namespace QUASADEX.Trust.Validators
{
    internal class PrincipalIntentValidator : TrustIntentValidator
    {
        public override ResolutionStatement Validate(ITrustCollection collection, Subject subject, object intent)
        {
            ResolutionStatement result = null;

            if (intent is AcceptPrincipal)
            {
                var ks = subject as PrincipalSubject;

                var handle = ks?.Principal as IPrincipalHandle;

                if (handle != null && collection.Group == TrustCollectionGroup.Interrogation)
                {
                    // our subject is represented by a seal that must be
                    // found on our interrogation chain

                    var stl =
                        collection.InquireSubjectKey(subject)
                            .OfType<ExplicitTrustStatement>()
                            .Where(s => IsTrustableIntent(s.Intent))
                            .ToList();

                    // One matching statement is enough; the list is only tested for being
                    // non-empty.
                    if (stl.Any())
                    {
                        result = new AcceptStatement(this);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only IsOperatorOf and DomainAuthority intents count; other explicit statements for the
        /// key are ignored.
        /// </summary>
        private bool IsTrustableIntent(object intent)
        {
            return intent is IsOperatorOf || intent is DomainAuthority;
        }
    }
}
