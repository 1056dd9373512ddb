/*
 * Congregation state that carries no data of its own.
 */
namespace BRIVOTEC.Consensus.Data.CongregationStates
{
    internal class Congregate : CongregationState
    {
        public Congregate()
        {
        }
    }
}
