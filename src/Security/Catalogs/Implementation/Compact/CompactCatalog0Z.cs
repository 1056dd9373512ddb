/*
 * Empty abstract layer adding only a protected constructor.
 */
namespace Security.Catalogs.Implementation.Compact
{
    internal abstract class CompactCatalog0Z : CompactCatalog02Records
    {
        protected CompactCatalog0Z()
        {
        }
    } // CompactCatalog0Z
}
