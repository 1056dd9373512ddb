/*
 * Defines a trace flag type that adds nothing to its consensus-node base class.
 */
using Cube.Diagnostics;

namespace BRIVOTEC.Diagnostics
{
    public class ConsensusNodeStateTraceFlag : ConsensusNodeTraceFlag
    {
        public ConsensusNodeStateTraceFlag()
        {
        }
    }
}
