namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// A congregation state that has a master list, now or as the list of the state to come.
    /// </summary>
    internal interface IConsensusStateWithMasterList
    {
        MasterList ML { get; }
    }
}
