namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// The consensus keys whose master lists name a given member, each once.
    /// </summary>
    public class RefreshData
    {
        public ConsensusKey[] Keys;
    }
}
