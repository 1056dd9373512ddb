/*
 * Congregation state holding no data; its inherited ToString yields "Initial".
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Diagnostics;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;

namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class Initial : CongregationState
    {
        public Initial()
        {
        }
    }
}
