using Common;
using DORLERIA.Security.Data;
using DORLERIA.Validation;
using Xunit;

namespace DRATAVELHostProgram.Tests.DORLERIA;

public class UserNameValidatorTests
{
    [Fact]
    public void ClassifiesBaseNamesAndDecodesKeyIdentifiers()
    {
        var host = UserNameValidator.ParseUserName("node-1.example.org/" + Base32Encoding.GetString(new byte[] { 7, 8, 9, 10, 11 }));
        Assert.True(host.IsValid);
        Assert.Equal(UserBaseNameKind.HostName, host.BaseKind);
        Assert.Equal(new byte[] { 7, 8, 9, 10, 11 }, host.KeyID);

        Assert.Equal(UserBaseNameKind.EmailName, UserNameValidator.ParseUserName("ann@example.org").BaseKind);
        Assert.Equal(UserBaseNameKind.Identifier, UserNameValidator.ParseUserName("build_agent").BaseKind);

        Assert.False(UserNameValidator.ParseUserName("ann@example.org/AE", nothrow: true).IsValid);
        Assert.False(UserNameValidator.ParseUserName("no name", nothrow: true).IsValid);
        Assert.False(UserNameValidator.ParseUserName("ann/not-base32!", nothrow: true).IsValid);
    }
}
