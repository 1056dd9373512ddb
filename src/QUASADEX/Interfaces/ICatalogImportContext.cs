using Cube.Interface;
using Cube.Interface.Security;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Publication;

namespace QUASADEX.Interfaces
{

/// <summary>
/// Unspecified is 0 and is not a valid action.
/// </summary>
public enum CatalogImportAction
{
    Unspecified = 0,
    Publish = 1,
    Detach  = 2
}

/// <summary>
/// Runs after the import and can return further publications.
/// </summary>
public delegate IEnumerable<ICatalogImportPublication> CatalogImportPostProcessing(ICatalogImportContext context);

/// <summary>
/// Shared state for a single catalog import. Links are queued with QueueLinkReference and checked
/// with IsLinkReferencePresent; missing ones are reported by document ID.
/// </summary>
public interface ICatalogImportContext : IServiceProvider
{
    // Import action.
    CatalogImportAction ImportAction { get; }

    // Cryptographic signing agent.
    IAttachmentSigner Signer { get; }

    // Publication index, relative to the root of the catalog.
    string PublicationIndex { get; }

    // Destination catalog for publications.
    ICubeStorage Destination { get; }

    // Protocol provider used for QUASADEX-1.0 I/O
    IProvider Provider { get; }

    // Default access control for catalog at the destination.
    AccessControlSpecifier DefaultAccessControl { get; }

    // Force indication. Will overwite when set.
    bool Force { get; }

    // Catalog import filter for file extension.
    IEnumerable<object> QueryContentTypeHandlers(object argument);

    // Account for a link/reference queued by a publication.
    bool QueueLinkReference(object sender, string uri);

    // Checks if a link/reference is known by the import package.
    bool IsLinkReferencePresent(object sender, string uri);

    // Queue a post import publication handler.
    void QueuePostProcessing(object handler, CatalogImportPostProcessing pp);

    // Query the content elements of a document.
    IEnumerable<ICatalogImportPublication> QueryDocumentContentElements(string docid);

    // Try to lookup an import file handler by content-type for an incoming request.
    bool TryGetImportHandler(IEnumerable<object> handlerlist, out ICatalogImportFileHandler handler);

    // Report Catalog import action result.
    void ReportActionResult(object action, object result);

    // Report missing links within a document.
    void ReportMissingLinks(string docid, IEnumerable<string> uris = null);
}

/// <summary>
/// One import file can produce several publications.
/// </summary>
public interface ICatalogImportFileHandler
{
    // Import file stream.
    IEnumerable<ICatalogImportPublication> Import(System.IO.Stream content, ContentType contenttype,
                                                  string relativepath);
}
}
