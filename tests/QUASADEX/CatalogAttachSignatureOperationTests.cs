using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Common;
using QUASADEX;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Interfaces;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CatalogAttachSignatureOperationTests
{
    /// <summary>
    /// Answers every call of the interface T through one function of the method name and arguments.
    /// </summary>
    internal sealed class Fake<T> : RealProxy
    {
        private readonly Func<string, object[], object> _answer;

        private Fake(Func<string, object[], object> answer) : base(typeof(T))
        {
            _answer = answer;
        }

        public static T Create(Func<string, object[], object> answer) => (T)new Fake<T>(answer).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            return new ReturnMessage(_answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// Signs as the context's acting principal, as a caller without an AS clause would.
    /// </summary>
    private sealed class DefaultActorOperation : CatalogAttachSignatureOperation
    {
        public DefaultActorOperation(IExecutionContext ec) : base(ec) { }
        public override bool UseDefaultIdentity => true;
    }

    [Fact]
    public void EveryItemTheQueryFindsIsSigned()
    {
        var query = new object();
        var actor = Fake<IPrincipalHandle>.Create((name, args) => null);
        var target = Fake<IExecutionTarget>.Create((name, args) => name != "Execute" ? null
            : args[0] == query ? new CatalogResultCollection { Items = new List<CatalogResultItemHeader> { new CatalogResultItem { Anchor = new BinaryIdentifier { Data = new byte[] { 1 } } }, new CatalogResultItem { Anchor = new BinaryIdentifier { Data = new byte[] { 2 } } } } }
            : args[0] is IdentityGetDefaultCommand ? actor
            : new CatalogAttachResult { Items = new[] { new CatalogAttachResultItem { Anchor = (BinaryIdentifier)((CatalogAttachWriteCommand)args[0]).Anchor } } });
        var ec = Fake<IExecutionContext>.Create((name, args) => name == "get_Target" ? target : null);

        var result = new DefaultActorOperation(ec).WithNode(new CatalogAttachSignatureCommand { Query = query }).Execute();

        Assert.Equal(new byte[] { 1, 2 }, result.Items.Select(i => i.Anchor.Data[0]));
    }
}
