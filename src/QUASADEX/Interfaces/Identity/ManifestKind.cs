/*
 * Enumerates two manifest kinds: trust lists and domain manifests.
 */
namespace QUASADEX.Interfaces.Identity
{
    public enum ManifestKind
    {
        TrustList,
        DomainManifest
    }
}
