using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Exceptions;
using QUASADEX.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class BinarySerializerTests
{
    private static readonly SerializationTypeCollection Types = new SerializationTypeCollection(new[] { typeof(AuthorityCertificateRequestCommand), typeof(EncryptionKeyDescriptor) });

    [Fact]
    public void CommandWithNestedDescriptorReadsBackEqual()
    {
        var command = new AuthorityCertificateRequestCommand
        {
            Interaction = "request",
            CertReqID = "r-7",
            Data = new EncryptionKeyDescriptor { KeyID = "k1", ParameterR = new byte[] { 1, 2, 3 } },
        };
        var serializer = new BinarySerializer(Types);
        var stream = new MemoryStream();

        serializer.Serialize(command, stream);
        stream.Position = 0;
        var read = Assert.IsType<AuthorityCertificateRequestCommand>(serializer.Deserialize(stream));

        Assert.Equal("request", read.Interaction);
        Assert.Equal("r-7", read.CertReqID);
        Assert.Null(read.Selector);
        var key = Assert.IsType<EncryptionKeyDescriptor>(read.Data);
        Assert.Equal("k1", key.KeyID);
        Assert.Equal(new byte[] { 1, 2, 3 }, key.ParameterR);
        Assert.Null(key.KeyCheck);
    }

    [Fact]
    public void UnknownTypeTagIsRejected()
    {
        var stream = new MemoryStream();
        new BinarySerializer(new SerializationTypeCollection(new[] { typeof(EncryptionKeyDescriptor) }))
            .Serialize(new EncryptionKeyDescriptor { KeyID = "k1" }, stream);
        stream.Position = 0;

        Assert.Throws<SerializerException>(() => new BinarySerializer(new SerializationTypeCollection(new[] { typeof(AuthorityCertificateRequestCommand) })).Deserialize(stream));
    }
}
