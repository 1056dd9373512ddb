
/*
 * Abstract layer between ContingentMessage and the consensus messages; it adds no members.
 */
namespace BRIVOTEC.Consensus.Messages.Abstract
{
    public abstract class ConsensusMessage : ContingentMessage
    {
        #region Constructors

        protected ConsensusMessage()
        {
        }

        #endregion
    }
}
