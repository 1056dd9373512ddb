namespace QUASADEX.Interfaces
{
    /// <summary>
    /// How a principal is referred to.
    /// </summary>
    public enum PrincipalReferenceKind
    {
        Default,
        OwnerReference,
        Explicit,
        CertificateContainingReference,
    }
}
