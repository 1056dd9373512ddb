using Security.Interfaces;
using Security.Serialization;
using Serialization.BER;
using Xunit;

namespace DRATAVELHostProgram.Tests.Serialization;

public class BERTests
{
    [Fact]
    public void ServiceMessageRoundTripsThroughBerStream()
    {
        var request = new ServiceRequest { InterfaceType = typeof(ISecurityProtocolSerializer), MethodName = "Serialize", Handle = "h1" };
        request.Set("text");
        request.Set(new byte[] { 1, 2, 255 });
        request.Set(-300L);
        request.Set(true);
        request.Set(null);
        request.Set(new[] { "a", "b" });

        var stream = new MemoryStream();
        new ServiceMessageSerializer().Serialize(request, stream);
        stream.Position = 0;
        var back = new ServiceMessageSerializer().Deserialize(stream);

        Assert.IsType<ServiceRequest>(back);
        Assert.Equal(typeof(ISecurityProtocolSerializer), back.InterfaceType);
        Assert.Equal(("Serialize", "h1"), (back.MethodName, back.Handle));
        Assert.Equal("text", back.Get<string>());
        Assert.Equal(new byte[] { 1, 2, 255 }, back.Get<byte[]>());
        Assert.Equal(-300L, back.Get<long>());
        Assert.True(back.Get<bool>());
        Assert.Null(back.Get<string>());
        Assert.Equal(new[] { "a", "b" }, back.Get<string[]>());
    }

    [Fact]
    public void ParsesLongFormsHighTagNumbersAndIndefiniteLengths()
    {
        var big = new BERNode(new Tag(TagClass.APPLICATION, false, 200), new byte[300]);
        var bytes = BERNode.CreateSequence(big).GetOuterBytes();
        Assert.Equal(new byte[] { 0x30, 0x82, 0x01, 0x32, 0x5F, 0x81, 0x48, 0x82, 0x01, 0x2C }, bytes.Take(10));
        var node = BERNode.Parse(bytes);
        Assert.Equal(new Tag(TagClass.APPLICATION, false, 200), node.Nodes[0].Tag);
        Assert.Equal(300, node.Nodes[0].Value.Length);

        var indefinite = BERNode.Parse(new byte[] { 0x30, 0x80, 0x02, 0x01, 0x05, 0xA1, 0x80, 0x05, 0x00, 0x00, 0x00, 0x00, 0x00 });
        Assert.Equal(5, indefinite.Nodes[0].GetInt32());
        Assert.Equal(UniversalTags.CS1C, indefinite.Nodes[1].Tag);
        Assert.Equal(UniversalTags.NULL, indefinite.Nodes[1].Nodes[0].Tag);

        Assert.Throws<BERException>(() => BERNode.Parse(new byte[] { 0x30, 0x05, 0x02, 0x01 }));
    }

    [Fact]
    public void NegativeIntegersAreEncodedInTheFewestBytes()
    {
        Assert.Equal(new byte[] { 0xFF }, BERNode.CreateSignedInteger(-1).Value);
        Assert.Equal(new byte[] { 0xFE, 0xD4 }, BERNode.CreateSignedInteger(-300).Value);
    }
}
