using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Configuration.CommandTypeSets;
using QUASADEX.Language;
using QUASADEX.Language.Syntax;
using QUASADEX.StereoTypes.Trust;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CFSLParserTests
{
    [Fact]
    public void ParsesACommandTextIntoTheCommandWithItsFieldsSet()
    {
        var parser = new CFSLParser(new[] { typeof(AuthorityStatusCommand) });

        var command = Assert.IsType<AuthorityStatusCommand>(parser.Parse("authority status $ca chain 'two'"));

        Assert.Equal("ca", Assert.IsType<AssetIdentifier>(command.Subject).Key);
        Assert.Equal(new object[] { "chain", "two" }, command.Arguments);
    }

    [Fact]
    public void DollarNamesAnAssetAndAtSignAVariable()
    {
        var parser = new CFSLParser(new[] { typeof(AuthorityStatusCommand) });

        Assert.Equal("ca", Assert.IsType<AssetIdentifier>(((AuthorityStatusCommand)parser.Parse("authority status $ca")).Subject).Key);
        Assert.Equal("v", Assert.IsType<VariableIdentifier>(((AuthorityStatusCommand)parser.Parse("authority status @v")).Subject).Key);
    }

    [Fact]
    public void SyntaxMethodsKeepDnsResolversApartFromSourcesInParseOrder()
    {
        var parser = new CFSLParser(new LanguageCommandTypeSet().GetTypes().Concat(new BasicCommandTypeSet().GetTypes()).Concat(new NetworkCommandTypeSet().GetTypes()));

        var command = Assert.IsType<NetworkSetupCommand>(parser.Parse("network setup dns resolver1 from resource 'hosts' user bob"));

        Assert.Equal(2, command.Arguments.Count);
        var dns = Assert.IsType<NetworkResolverSpecifier>(command.Arguments[0]);
        Assert.Equal("resolver1", Assert.IsType<LabelSyntax>(dns.Argument).Argument);
        Assert.Equal("hosts", command.Arguments[1]);
        Assert.Equal("bob", Assert.IsType<LabelSyntax>(command.UserName).Argument);
    }

    [Fact]
    public void IdentityAcquireStoresTheHostingIdentityOfItsAsClause()
    {
        var parser = new CFSLParser(new LanguageCommandTypeSet().GetTypes().Concat(new BasicCommandTypeSet().GetTypes()).Concat(new IdentityCommandTypeSet().GetTypes()));

        var command = Assert.IsType<IdentityAcquireCommand>(parser.Parse("identity acquire 'bob' as $h"));

        Assert.Equal("h", Assert.IsType<AssetIdentifier>(Assert.IsType<IdentitySpecifier>(command.HostingIdentity).Argument).Key);
    }

    [Fact]
    public void AStarSelectsEverything()
    {
        var parser = new CFSLParser(new LanguageCommandTypeSet().GetTypes().Concat(new DatabaseCommandTypeSet().GetTypes()));

        var command = Assert.IsType<SelectCommand>(parser.Parse("select * from $t"));

        Assert.Equal(new object[] { "*" }, command.Selectors);
    }

    [Fact]
    public void AnAttachmentLocatorKeepsTheCatalogOfItsOnClause()
    {
        var parser = new CFSLParser(new LanguageCommandTypeSet().GetTypes().Concat(new BasicCommandTypeSet().GetTypes()).Concat(new ContentReferenceTypeSet().GetTypes()));

        var locator = Assert.IsType<AttachmentLocator>(parser.Parse("attachment locator on $c"));

        Assert.Equal("c", Assert.IsType<AssetIdentifier>(Assert.IsType<CatalogSpecifier>(locator.Storage).Argument).Key);
    }

    [Fact]
    public void TheTrustCommandsTakeATrustImport()
    {
        var parser = new CFSLParser(new LanguageCommandTypeSet().GetTypes().Concat(new BasicCommandTypeSet().GetTypes()).Concat(new TrustCommandTypeSet().GetTypes()).Concat(new[] { typeof(KeyTrustElement), typeof(Persona) }));

        var command = Assert.IsType<TrustImportCommand>(parser.Parse("trust import persona to 'k'"));

        Assert.Equal(new object[] { "k" }, Assert.IsType<KeyTrustElement>(Assert.Single(command.Elements)).KeyIdentifiers);
    }
}
