/*
 * Base for states holding a master list, plus a settable IsSynchronized flag that starts false.
 */
namespace BRIVOTEC.Consensus.Data
{
    // this node is associated with a full master list
    internal abstract class ConsensusStateWithMasterList : ConsensusStateCompleted, IConsensusStateWithMasterList
    {
        #region Public properties
        public bool IsSynchronized { get; set; }
        #endregion

        #region Constructors
        public ConsensusStateWithMasterList(MasterList ml)
            : base(ml)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Example: a Secondary state whose list has Sequence 42 prints "Secondary(42)", because
        /// the base ToString reports the runtime class name.
        /// </summary>
        public override string ToString()
            => base.ToString() + "(" + ML.Sequence.ToString() + ")";
        #endregion
    }
}
