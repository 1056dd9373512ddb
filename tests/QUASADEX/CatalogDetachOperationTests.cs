using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using QUASADEX;
using QUASADEX.Catalog.Operations;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CatalogDetachOperationTests
{
    /// <summary>
    /// A context that answers no call; naming the catalog must not need one.
    /// </summary>
    private sealed class SilentContext : RealProxy
    {
        public SilentContext() : base(typeof(IExecutionContext)) { }
        public override IMessage Invoke(IMessage msg) => throw new NotSupportedException();
    }

    /// <summary>
    /// Shows the source the operation resolves its catalog and provider from.
    /// </summary>
    private sealed class SourceShown : CatalogDetachOperation
    {
        public SourceShown() : base((IExecutionContext)new SilentContext().GetTransparentProxy()) { }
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
