/*
 * Abstract base of congregation states; ToString reports the concrete class name.
 */
namespace BRIVOTEC.Consensus.Data
{
    public abstract class CongregationState
    {
        #region Public methods
        public override string ToString() => GetType().Name;

        protected CongregationState()
        {

        }
        #endregion
    }
}
