namespace Security.ECIC.State
{
    /// <summary>
    /// Interface indicates certificate is in a state
    /// where chain entry(s) can be added.
    /// </summary>
    interface CanAddChainEntry
    {
        // nothing
    }
}
