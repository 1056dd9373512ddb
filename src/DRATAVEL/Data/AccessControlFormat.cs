namespace DRATAVEL.Data
{
    /// <summary>
    /// Which permissions a permission read returns; ExplicitBoth returns those granted to the
    /// user and to its groups explicitly.
    /// </summary>
    public enum AccessControlFormat
    {
        ExplicitBoth = 3
    }
}
