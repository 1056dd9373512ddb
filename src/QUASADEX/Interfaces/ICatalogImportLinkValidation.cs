/*
 * Validates links against a catalog import context and returns nothing.
 */
using QUASADEX.Attributes;
using QUASADEX.Exceptions;

namespace QUASADEX.Interfaces
{

public interface ICatalogImportLinkValidation
{
    void ValidateLinks(ICatalogImportContext context);
}

}
