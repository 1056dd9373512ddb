using System;
using System.Collections.Generic;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;

namespace QUASADEX.Interfaces
{

/// <summary>
/// Content can come as a MIME stream or as Items; the encoder is applied before the publication is
/// persisted.
/// </summary>
public interface ICatalogImportPublication
{
    // Basic properties.
    object Kind { get; }
    /// <summary>
    /// Identifiers for the publication itself, its catalog and its document.
    /// </summary>
    string Identifier { get; }

    string CatalogURI { get; }
    string PublicationIdentifier { get; }
    string DocumentIdentifier { get; }
    IQualifier Anchor { get; }

    // Typical MIME implementation.
    System.IO.Stream Content { get; }
    ContentType ContentType { get; }
    StreamLocator ContentLocator { get; set; }

    // Alternative rep of content if MIME implementation is not enough.
    IEnumerable<object> Items { get; }

    // Descriptor object.
    PublicationDescriptor Descriptor { get; }

    // Access control and channel rights.
    IAccessControlList AccessControl { get; }

    // Check for attachment plugins.
    bool HasAttachments { get; }

    // Content rendering support.
    IEnumerable<object> GetRenderingParameters();

    // Called before the import action is persisted.
    ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder);
}

}
