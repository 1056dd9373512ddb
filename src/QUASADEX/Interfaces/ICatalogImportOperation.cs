/*
 * Declares a catalog import operation that is set up through chained With calls, most of which
 * take untyped object arguments, and whose Execute produces a CatalogImportResult.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Exceptions;
using System.Collections.Generic;
using QUASADEX.Commands.Security;
using Common;

namespace QUASADEX.Interfaces
{
/// <summary>
/// Fluent builder: each With call returns the operation, and Execute runs the import.
/// </summary>
[ObjectFactory]
public interface ICatalogImportOperation
{
    ICatalogImportOperation WithSigner(object argument);
    /// <summary>
    /// Sources arrive as one sequence, so several inputs are given in a single call.
    /// </summary>
    ICatalogImportOperation WithSources(IEnumerable<object> sources);
    ICatalogImportOperation WithPublicationIndex(object argument);
    /// <summary>
    /// Unspecified (0) is not a valid CatalogImportAction, so pass Publish or Detach.
    /// </summary>
    ICatalogImportOperation WithAction(CatalogImportAction action, object parameters);
    ICatalogImportOperation WithLogoResource(object logoresource);
    ICatalogImportOperation WithForce(object force);
    ICatalogImportOperation WithCatalog(object argument);

    CatalogImportResult Execute();
}
}
