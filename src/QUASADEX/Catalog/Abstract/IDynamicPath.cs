/*
 * Contracts for resolving a dynamic path: a context with the source locator and default resource,
 * a result with validity and locator, and keyword output.
 */
namespace QUASADEX.Catalog.Abstract
{
    using System.Collections.Generic;

    using Commands.Catalog;

    public interface IDynamicPathContext
    {
        AttachmentLocator Source { get; }
        AttachmentContentReference DefaultResource { get; }
    }

    public interface IDynamicPathResult
    {
        bool IsValid { get; }

        ContentReference Locator { get; }
    }

    public interface IDynamicPathKeywordResult
    {
        IEnumerable<string> Keywords { get; }
    }
}
