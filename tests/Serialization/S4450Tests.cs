using System.Collections.Generic;
using DRATAVEL.Data;
using DRATAVEL.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.Serialization;

public class S4450Tests
{
    [Fact]
    public void RepositoryRequestComesBackAsItWasSent()
    {
        // As the CRRP node and the web tasks exchange requests: object, nested object, list and enum.
        var key = new byte[32];
        key[31] = 9;
        var request = new RetentionRequest
        {
            Action = RetentionAction.Delete,
            Affected = new StreamKeySet().WithStreamKey(key),
            Parameters = new List<RetentionParameters> { new RetentionParameters { PolicyName = "keep", ActionCode = RetentionAction.Delete }, null },
        };

        var copy = CUBE4450Serializer.Instance.DeserializeFromBuffer<RetentionRequest>(CUBE4450Serializer.Instance.SerializeToArray(request));

        Assert.Equal(RetentionAction.Delete, copy.Action);
        Assert.Equal(new[] { key }, copy.Affected.StreamKeys);
        Assert.Equal("keep", copy.Parameters[0].PolicyName);
        Assert.Equal(RetentionAction.Delete, copy.Parameters[0].ActionCode);
        Assert.Null(copy.Parameters[1]);
        Assert.Null(CUBE4450Serializer.Instance.DeserializeFromBuffer<object>(CUBE4450Serializer.Instance.SerializeToArray(null)));
    }
}
