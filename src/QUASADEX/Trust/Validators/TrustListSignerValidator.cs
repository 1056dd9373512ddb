/*
 * Returns an indifferent resolution for every subject and intent, so this validator never decides
 * on its own and Compute moves on to its next stage.
 */
using QUASADEX.StereoTypes;
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Statements;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Comparers;
using QUASADEX.StereoTypes.Trust;

namespace QUASADEX.Trust.Validators
{
    internal class TrustListSignerValidator : TrustIntentValidator
    {
        public override ResolutionStatement Validate(ITrustCollection tc, Subject subject, object intent)
        {
            ResolutionStatement result = new IndifferentStatement();

            if (result.IsAccepted())
            {
                Common.Log.Restraint("R2579-15: TLSV subject [" + subject + "] intent [" + intent + "] was accepted by resolution [" + result + "].");
            }

            return result;
        }
    }
}
