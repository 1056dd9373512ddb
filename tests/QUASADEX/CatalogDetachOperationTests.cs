using QUASADEX;
using QUASADEX.Catalog.Operations;
using Xunit;
using static DRATAVELHostProgram.Tests.QUASADEX.CatalogAttachSignatureOperationTests;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CatalogDetachOperationTests
{
    /// <summary>
    /// Shows the source the operation resolves its catalog and provider from.
    /// </summary>
    private sealed class SourceShown : CatalogDetachOperation
    {
        public SourceShown() : base(Fake<IExecutionContext>.Create((name, args) => null)) { }
        public object Shown => Source;
    }

    [Fact]
    public void TheRequestedCatalogIsTheSourceOfTheDetach()
    {
        var catalog = new object();
        var operation = new SourceShown();
        operation.WithCatalog(catalog);

        Assert.Same(catalog, operation.Shown);
    }
}
