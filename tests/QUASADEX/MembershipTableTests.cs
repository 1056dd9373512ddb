using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Identity.Groups;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class MembershipTableTests
{
    [Fact]
    public void MemberNamedWithKeyIsFoundByItsKeyAndRolesAreChecked()
    {
        var table = new MembershipTable();
        table.AddMember(new GroupMemberDescriptor { Identity = new IdentityReference { QualifiedName = "alice.example/KEYA" } }.WithRole("admin"));
        table.AddMember(new IdentityReference { QualifiedName = "bob.example" });

        Assert.True(table.IsMember(new IdentityReference { KeyID = "KEYA" }, "admin"));
        Assert.False(table.IsMember(new IdentityReference { KeyID = "KEYA" }, "reader"));
        Assert.True(table.IsMember(new IdentityReference { QualifiedName = "BOB.example" }));
        Assert.False(table.IsMember(new IdentityReference { QualifiedName = "carol.example" }));
        Assert.Equal(GroupMemberReferenceKind.KeyIdentifier, table.GetMembers(null).Members[0].Kind);
    }

    [Fact]
    public void RoleGivenToAnIdentityNotYetAddedMakesItAMemberWithThatRole()
    {
        var table = new MembershipTable();
        table.AddRole(new IdentityReference { QualifiedName = "dave.example" }, "reader");

        Assert.True(table.IsMember(new IdentityReference { QualifiedName = "dave.example" }, "reader"));
    }
}
