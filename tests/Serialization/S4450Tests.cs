using DRATAVEL.Data;
using DRATAVEL.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.Serialization;

public class S4450Tests
{
    [Fact]
    public void AttachParametersRoundTripThroughCubeBinarySerializer()
    {
        var expires = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc);
        var collection = new AttachParameterCollection
        {
            Items = new List<AttachParameters>
            {
                new AttachParameters
                {
                    ActionCode = AttachAction.Detach,
                    ContentKey = new byte[] { 1, 2, 3 },
                    ContentType = "text/plain",
                    Expires = expires,
                    Signature = new AttachmentSignature { KeyIdentifier = "k1", VerifyData = new byte[] { 9 } },
                    Retention = new List<RetentionParameters> { new RetentionParameters { PolicyName = "p" } }
                },
                null
            }
        };

        var bytes = CUBE4450Serializer.Instance.SerializeToArray(collection);
        var back = CUBE4450Serializer.Instance.DeserializeFromBuffer<AttachParameterCollection>(bytes);

        Assert.Equal(2, back.Items.Count);
        Assert.Null(back.Items[1]);
        var item = back.Items[0];
        Assert.Equal((AttachAction.Detach, "text/plain", expires), (item.ActionCode, item.ContentType, item.Expires));
        Assert.Equal(new byte[] { 1, 2, 3 }, item.ContentKey);
        Assert.Null(item.Content);
        Assert.Equal("k1", item.Signature.KeyIdentifier);
        Assert.Equal("p", item.Retention.Single().PolicyName);
    }
}
