namespace BRIVOTEC.Consensus.Data.Persistent
{
    /// <summary>
    /// The state of a contingent node as a member record stores it; the values are kept in the
    /// database, so their order stays fixed.
    /// </summary>
    public enum ContingentNodeState
    {
        Undefined,
        Initial,
        Lookup,
        Connecting,
        Connected,
        Susceptible,
        Certified,
        Meshing,
        Meshed,
        Recovering,
        Recovered,
        Joining,
        Joined,
        Operational,
        Unreachable,
        Decommissioned
    }
}
