namespace DRATAVEL.Data
{
    /// <summary>
    /// Order and range of a query's results; the value is passed to the query procedure.
    /// </summary>
    public enum QueryDirection
    {
        Forward = 0,
        Backward = 1,
        Future = 2,
        Committed = 3,
        NewestToOldest = Backward
    }
}
