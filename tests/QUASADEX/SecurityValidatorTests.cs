using Common;
using Communication.Interfaces;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Interfaces;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class SecurityValidatorTests
{
    [Fact]
    public void ExpirationIsTheEndTimeOfTheElementOfTheRequestedKind()
    {
        var plain = new DateTime(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var failover = new DateTime(2027, 2, 1, 0, 0, 0, DateTimeKind.Utc);
        var descriptor = new PublicationDescriptor();
        descriptor.Items.Add(new ExpirationElement { EndTime = plain });
        descriptor.Items.Add(new ExpirationElement { EndTime = failover, Kind = "failover" });

        var validator = ObjectFactory.CreateInstance<IExpirationValidator>();

        Assert.Equal(plain, validator.GetExpirationTime(null, descriptor));
        Assert.Equal(failover, validator.GetExpirationTime(null, descriptor, "failover"));
        Assert.Equal(DateTime.MaxValue, validator.GetExpirationTime(null, new PublicationDescriptor()));
    }

    [Fact]
    public void AuthenticationDataNamesItsQualifiedUser()
    {
        ObjectFactory.CreateInstance(out IAuthenticationDataValidator validator);

        Assert.True(validator.Accept(new SessionAuthenticationData { UPN = "ann@example.org" }));
        Assert.Equal("ann@example.org", validator.AuthenticatedName);
        Assert.Throws<ArgumentException>(() => validator.Accept(new SessionAuthenticationData { UPN = "not a name" }));
    }
}
