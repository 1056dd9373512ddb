/*
 * Data-free congregation state; ToString yields "ForwardAndWait".
 */
namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class ForwardAndWait : CongregationState
    {
        public ForwardAndWait()
        {
        }
    }
}
