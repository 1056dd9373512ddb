/*
 * Defines an intent statement backed by a signer statement, ranked at priority 10, below explicit
 * statements at 100.
 */
using System;

namespace QUASADEX.Trust.Statements
{
    public class SignedIntentStatement : IntentTrustStatement
    {
        public readonly SignerStatement Signature;

        public override int Priority => 10;

        public SignedIntentStatement(SignerStatement signer, StereoType intent, object subject = null, ResolutionStatement resolution = null, object evidence = null)
            : base(intent, subject, resolution, evidence)
        {
            this.Signature = signer ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Wraps a bare principal in an untyped signer statement with no evidence; the resolution
        /// then defaults to accept.
        /// </summary>
        public SignedIntentStatement(global::Security.ISecurityPrincipal signer, StereoType intent, object subject)
            : this(new UntypedSignerStatement(signer), intent, subject)
        {
        }
    }
}
