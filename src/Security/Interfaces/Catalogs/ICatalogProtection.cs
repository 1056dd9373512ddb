/*
 * Catalog that can also be given an outer and an inner stream protection.
 */
using Security.Interfaces;
using Security.Interfaces.Catalogs;

namespace Security.Interfaces.Catalogs
{
    internal interface ICatalogProtection : ICatalog
    {
        void SetProtection(ISecurityStreamProtection outer, ISecurityStreamProtection inner);
    }
} // Security.Interfaces.Catalogs
