using DRATAVELHostProgram.Tests.Security;
using QUASADEX.Security;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust.Statements;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class DomainTrustTests
{
    [Fact]
    public void KeyStoreManagerGrantedInADomainQualifiesThereAsTheAuthorityChecks()
    {
        var manager = new TestPrincipal("manager@example.com");
        var map = new DomainTrustMap(new KeyStoreManagerIntent(), "authority");
        map.AcquireCollection("example.com").Add(new ExplicitTrustStatement(new KeyStoreManagerIntent(), manager, null, map));

        Assert.True(map.Qualify("Example.COM", new KeyStoreManagerIntent(), manager));
    }
}
