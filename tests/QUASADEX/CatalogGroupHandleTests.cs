using QUASADEX;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Identity.Groups;
using QUASADEX.Interfaces;
using Xunit;
using static DRATAVELHostProgram.Tests.QUASADEX.CatalogAttachSignatureOperationTests;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CatalogGroupHandleTests
{
    /// <summary>
    /// A group whose manifest is taken as loaded, with an empty table, and whose owner may sign.
    /// </summary>
    private sealed class LoadedGroup : CatalogGroupHandle
    {
        public LoadedGroup() : base(
            Fake<IExecutionTargetHandles>.Create((name, args) => name == "GetHandle" ? 1L : null),
            new CatalopelmeTorarameters { Owner = Fake<IPrincipalHandle>.Create((name, args) => null), Catalog = Fake<ICubeStorage>.Create((name, args) => null), Anchor = new StaticAnchor("g") })
        {
            SetState(new Ready(null, new MembershipTable()));
        }

        public override bool CanModify => true;
    }

    [Fact]
    public void AMemberAddedToTheLoadedGroupLeavesItModified()
    {
        var group = new LoadedGroup();
        Assert.False(group.IsModified);

        group.AddMembers(new[] { new GroupMemberDescriptor { Identity = new IdentityReference { QualifiedName = "erin.example" } } });

        Assert.True(group.IsModified);
    }
}
