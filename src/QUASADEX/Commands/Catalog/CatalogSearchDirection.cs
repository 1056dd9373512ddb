/*
 * Catalog search direction where Backward is 0, so default(CatalogSearchDirection) is Backward.
 */
namespace QUASADEX.Commands.Catalog
{

public enum CatalogSearchDirection
{
    Backward = 0,
    Forward  = 1
}
}
