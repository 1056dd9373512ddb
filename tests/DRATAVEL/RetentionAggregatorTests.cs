using DRATAVEL.Data;
using DRATAVEL.Security;
using DRATAVEL.SQL;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class RetentionAggregatorTests
{
    private static readonly AuthorizationTicket Alice = new AuthorizationTicket { UserName = "alice", IsAuthenticated = true };

    [Fact]
    public void EmitsOnlyStateChangesAgainstExistingPolicies()
    {
        var existing = new[] { new RetentionStatus { PolicyName = "alice:A" } };
        var requested = new[]
        {
            new RetentionParameters { PolicyName = "A", ActionCode = RetentionAction.Activate },
            new RetentionParameters { PolicyName = "B", ActionCode = RetentionAction.Activate },
            new RetentionParameters { PolicyName = "A", ActionCode = RetentionAction.Deactivate },
        };

        var changes = RetentionAggregator.Aggregate(existing, requested, Alice, RetentionAction.Activate).ToArray();

        Assert.Equal(new[] { ("alice:B", RetentionAction.Activate), ("alice:A", RetentionAction.Deactivate) },
            changes.Select(c => (c.PolicyName, c.ActionCode)));
    }

    [Fact]
    public void NoRequestActivatesTheUsersStandardPolicy()
    {
        var changes = RetentionAggregator.Aggregate(new RetentionStatus[0], null, Alice, RetentionAction.AddPolicy).ToArray();

        Assert.Equal(new[] { ("alice:", RetentionAction.Activate) }, changes.Select(c => (c.PolicyName, c.ActionCode)));
    }

    [Fact]
    public void ARowWithoutActionGetsTheDefaultAction()
    {
        var existing = new[] { new RetentionStatus { PolicyName = "alice:A" } };
        var requested = new[] { new RetentionParameters { PolicyName = "A" } };

        var changes = RetentionAggregator.Aggregate(existing, requested, Alice, RetentionAction.Deactivate).ToArray();

        Assert.Equal(new[] { ("alice:A", RetentionAction.Deactivate) }, changes.Select(c => (c.PolicyName, c.ActionCode)));
    }
}
