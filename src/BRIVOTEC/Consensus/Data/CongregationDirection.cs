namespace BRIVOTEC.Consensus.Data
{
    /// <summary>
    /// Which way along the cycle a congregate message travels.
    /// </summary>
    public enum CongregationDirection : byte
    {
        Left,
        Right
    }
}
