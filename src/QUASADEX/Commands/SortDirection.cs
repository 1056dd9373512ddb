/*
 * Sort order where Forward is 0, the opposite numbering from CatalogSearchDirection.
 */
namespace QUASADEX.Commands
{
public enum SortDirection
{
    Forward  = 0,
    Backward = 1
}
}
