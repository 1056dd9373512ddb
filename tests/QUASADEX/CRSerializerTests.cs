using QUASADEX.Attributes;
using QUASADEX.Commands.Security;
using QUASADEX.Serialization;
using QUASADEX.Exceptions;
using Xunit;

namespace DRATAVELHostProgram.Tests.QUASADEX;

public class CRSerializerTests
{
    [Fact]
    public void CommandRecordReadsBackEqual()
    {
        var command = new AuthorityCertificateRequestCommand
        {
            Interaction = "request",
            CertReqID = "r-7",
            Data = new EncryptionKeyDescriptor { KeyID = "k1", ParameterR = new byte[] { 1, 2, 3 } },
        };
        var serializer = new CRSerializer(new[] { typeof(AuthorityCertificateRequestCommand), typeof(EncryptionKeyDescriptor) });

        var read = Assert.IsType<AuthorityCertificateRequestCommand>(serializer.DeserializeFromByteArray(serializer.SerializeToByteArray(command)));

        Assert.Equal("request", read.Interaction);
        Assert.Equal("r-7", read.CertReqID);
        Assert.Null(read.Selector);
        var key = Assert.IsType<EncryptionKeyDescriptor>(read.Data);
        Assert.Equal("k1", key.KeyID);
        Assert.Equal(new byte[] { 1, 2, 3 }, key.ParameterR);
        Assert.Null(key.KeyCheck);
    }

    [Fact]
    public void RecordOfTypeOutsideTheTypeSetIsRejected()
    {
        var bytes = new CRSerializer(new[] { typeof(EncryptionKeyDescriptor) }).SerializeToByteArray(new EncryptionKeyDescriptor { KeyID = "k1" });

        Assert.Throws<CRSerializationBinderException>(() => new CRSerializer(new[] { typeof(AuthorityCertificateRequestCommand) }).DeserializeFromByteArray(bytes));
    }

    [SerializationSyntax((SyntaxIdentifier)987654)]
    public class CounterRecord
    {
        [SerializationSyntax(1L)] public int Count { get; set; } = 5;
    }

    [Fact]
    public void MemberSetToItsTypeDefaultReadsBackAsDefault()
    {
        var serializer = new CRSerializer(new[] { typeof(CounterRecord) });

        var read = Assert.IsType<CounterRecord>(serializer.DeserializeFromByteArray(serializer.SerializeToByteArray(new CounterRecord { Count = 0 })));

        Assert.Equal(0, read.Count);
    }

    [Fact]
    public void CompressedBufferedRecordReadsBackItsContent()
    {
        var payload = new byte[1000];
        for (int i = 0; i < payload.Length; i++) payload[i] = (byte)(i % 7);
        var stream = new System.IO.MemoryStream();
        var writer = new QUASADEXWriter(stream).WithCompression();
        writer.WriteKind(global::QUASADEX.Attributes.SyntaxIdentifier.Signature);
        writer.WriteBuffer(payload);
        writer.WriteContentEnd();

        stream.Position = 0;
        var reader = new QUASADEXReader(stream);
        Assert.NotNull(reader.ReadHeader());
        Assert.True(reader.Current.Compressed);
        Assert.Equal(payload, reader.ReadBuffer(payload.Length));
    }
}
