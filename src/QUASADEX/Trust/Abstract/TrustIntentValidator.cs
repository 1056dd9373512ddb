using System.Diagnostics;
using Common;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;
using QUASADEX.Trust.Scopes;

namespace QUASADEX.Trust.Abstract
{
    // Validators test for rooted trusts in intent collections. Validators
    // typically work with specific intents rather than permissions. A
    // permission referencing a validator is considered rooted because what
    // makes it so is the presence of the validator which has a definite trust
    // category.

    public abstract class TrustIntentValidator : ITrustIntentValidator
    {
        public abstract ResolutionStatement Validate(ITrustCollection tc, Subject subject, object intent);

        public virtual ITrustScope Scope => new UnspecifiedTrustScope();

        /// <summary>
        /// Warnings are written only when the validator warning trace flag is enabled.
        /// </summary>
        protected virtual bool ShowWarnings => ClassTrace.IsTraceEnabled(typeof(TrustIntentValidatorWarningTraceFlag));

        public override string ToString() => GetType().Name;

        protected void Warning(string message)
        {
            if (ShowWarnings)
            {
                Log.Warning("{0}", message);
            }
        }

        /// <summary>
        /// Calls are removed unless the VERBOSE symbol is defined.
        /// </summary>
        [Conditional("VERBOSE")]
        protected void Status(string message) => Log.Status("{0}", message);
    }
}
