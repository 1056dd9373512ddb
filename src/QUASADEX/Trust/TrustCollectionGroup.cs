namespace QUASADEX.Trust
{
    /// <summary>
    /// Group of a trust collection; validators treat the collections of a group alike.
    /// </summary>
    public enum TrustCollectionGroup
    {
        Default,
        Interrogation,
        TCUserDomain,
        client,
    }
}
