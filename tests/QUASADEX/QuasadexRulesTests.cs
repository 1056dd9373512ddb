using QUASADEX.Attributes;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Deployment.SearchArguments;
using QUASADEX.Extensions;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class QuasadexRulesTests
{
    [Fact]
    public void OnlyIntegerAndBooleanSyntaxIdentifiersAreValueTypes()
    {
        Assert.True(SyntaxIdentifier.Boolean.IsValueType());
        Assert.True(SyntaxIdentifier.UnsignedLong.IsValueType());
        Assert.False(SyntaxIdentifier.String.IsValueType());
        Assert.False(SyntaxIdentifier.ManifestCacheBinding.IsValueType());
    }

    [Fact]
    public void CombiningPackageSearchArgumentsKeepsTheOnlyOneOrNestsBoth()
    {
        var branch = new PackageBranchSearchArgument("main");
        var current = new PackageCurrentSearchArgument();

        Assert.Null(PackageSearchArgument.Combine(null, null));
        Assert.Same(branch, PackageSearchArgument.Combine(null, branch));
        Assert.Same(branch, PackageSearchArgument.Combine(branch, null));

        var both = Assert.IsType<PackageCombinedSearchArgument>(PackageSearchArgument.Combine(branch, current));
        Assert.Equal(new PackageSearchArgument[] { branch, current }, both.Elements);
    }
}
