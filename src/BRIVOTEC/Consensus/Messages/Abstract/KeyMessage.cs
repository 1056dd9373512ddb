/*
 * Abstract consensus message carrying a ConsensusKey; the insert, master, query and subscribe
 * messages derive from it.
 */
using BRIVOTEC.Consensus.Data;

namespace BRIVOTEC.Consensus.Messages.Abstract
{
    public abstract class KeyMessage : ConsensusMessage
    {
        #region Public properties

        public ConsensusKey Key { get; set; }

        #endregion

        #region Constructors

        protected KeyMessage()
        {
        }

        #endregion
    }
}
