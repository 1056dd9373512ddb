using Cube.Consensus;
using Cube.Consensus.States;

namespace Cube.Extensions
{
    /* ---------------------------------------------------------------------- */
    ///
    /// RoundStateExtensions
    ///
    /// <summary>
    /// Provides extensions to RoundState.
    /// </summary>
    ///
    /* ---------------------------------------------------------------------- */
    public static class RoundStateExtensions
    {
        /* ------------------------------------------------------------------ */
        ///
        /// IsInitial
        ///
        /// <summary>
        /// True if the state is initial.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool IsInitial(this RoundState rs)
        {
            return rs == RoundState.initial;
        }

        /* ------------------------------------------------------------------ */
        ///
        /// IsDecided
        ///
        /// <summary>
        /// True if the state is any of the decided states.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool IsDecided(this RoundState rs)
        {
            switch(rs)
            {
            // commitmentDecided counts as decided but not as on the master list.
            case RoundState.commitmentDecided:
            case RoundState.transitionDecided:
            case RoundState.cycleDecided:
                return true;
            default:
                break;
            }
            return false;
        }

        /* ------------------------------------------------------------------ */
        ///
        /// IsOnMasterList
        ///
        /// <summary>
        /// True if the state is any of the decided integral states.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool IsOnMasterList(this RoundState rs)
        {
            // Only transitionDecided and cycleDecided count; commitmentDecided does not.
            switch (rs)
            {
            case RoundState.transitionDecided:
            case RoundState.cycleDecided:
                return true;
            default:
                break;
            }
            return false;
        }

        /* ------------------------------------------------------------------ */
        ///
        /// IsCongregationComplete
        ///
        /// <summary>
        /// True if the state is any of the cycle states.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool IsCongregationComplete(this RoundState rs)
        {
            switch (rs)
            {
            // Undecided transition and cycle count, but not their decided forms.
            case RoundState.transition:
            case RoundState.cycle:
                return true;
            default:
                break;
            }
            return false;
        }

        /* ------------------------------------------------------------------ */
        ///
        /// CanInstallCycle
        ///
        /// <summary>
        /// True if the state allows a new congregation cycle to be
        /// installed.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public static bool CanInstallCycle(this RoundState rs)
        {
            switch (rs)
            {
            // Install is allowed from undecided commitment, transition and cycle states; initial
            // and every decided state refuse.
            case RoundState.commitment:
            case RoundState.transition:
            case RoundState.cycle:
                return true;
            }
            return false;
        }
    }
}
