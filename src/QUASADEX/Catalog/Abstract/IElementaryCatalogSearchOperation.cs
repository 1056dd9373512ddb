/*
 * A search step configured through setters for actor, parameters, qualifier, source and
 * pagination, whose Execute returns a sequence marked NotNull, so callers need no null check.
 */
namespace QUASADEX.Catalog.Abstract
{
    using System.Collections.Generic;

    using Annotations;

    using Commands.Database.Parameters;
    using Interfaces;
    using Commands.Catalog;

    public interface IElementaryCatalogSearchOperation
    {
        void SetActor(object argument);
        void SetParameters(CatalogSearchParameters parameters);
        void SetQualifier(IQualifier qualifier);
        void SetSource(object argument);
        void SetPagination(RecordSetPaginationParameters argument);

        [NotNull] IEnumerable<object> Execute();
    }
}
