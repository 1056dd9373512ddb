using Common;
using QUASADEX;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Security;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Security;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class DomainTrustMapTests
{
    /// <summary>
    /// Gives every statement no scope, which is all building one asks of the converter.
    /// </summary>
    [ObjectFactory(-1)]
    private sealed class NoScopeConverter : ITrustStatementConverter
    {
        public object ConvertToTrustStatementOrCollection(IExecutionContext ec, object argument, ITrustScope scope) => null;
        public TrustStatement ConvertTrustElementsToStatement(IExecutionContext ec, IEnumerable<global::QUASADEX.Commands.Trust.TrustElement> elist, ResolutionStatement accept = null, object evidence = null) => null;
        public TrustStatement ExtractExplicitTrustStatement(IExecutionContext ec, IReadOnlyPublicationRecord pr, ITrustScope scope) => null;
        public TrustStatement Simplify(IEnumerable<TrustStatement> list) => null;
        public IEnumerable<ISecurityPrincipal> GetSigners(TrustStatement trust) => null;
        public ITrustScope ConvertToTrustScope(object argument) => null;
        public string ToDebugString(TrustStatement trust) => null;
    }

    [Fact]
    public void StatusForOneDomainHoldsOnlyThatDomainsGrants()
    {
        KeyIdentifier alice = "AAAA", bob = "BBBB";
        var map = new DomainTrustMap(new KeyStoreManagerIntent(), "store");
        map.AcquireCollection("a.example").Add(new ExplicitTrustStatement(new KeyStoreManagerIntent(), alice));
        map.AcquireCollection("b.example").Add(new ExplicitTrustStatement(new KeyStoreManagerIntent(), bob));

        Assert.Same(bob, Assert.Single(map.GetStatus(null, "B.example")).Subject);
        Assert.Equal(2, map.GetStatus(null, null).Count());
    }
}
