using Serialization.NBCompact;
using Xunit;

namespace DRATAVELHostProgram.Tests.Serialization;

public class NBCompactTests
{
    public class SampleRecord : NBCompactRecord
    {
        public int Count;
        public long Size;
        public string Name;
        public byte[] Data;
        public int NameIndex;
        public int DigestIndex;

        public override int Tag => 0x10;
    }

    [Fact]
    public void RecordsAndTablesRoundTrip()
    {
        var stream = new MemoryStream();
        var serializer = new NBCompactSerializer(stream);
        var digest = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
        var record = new SampleRecord
        {
            Count = -300,
            Size = 1L << 40,
            Name = "größe",
            Data = new byte[] { 1, 2, 3 },
            NameIndex = serializer.TranslateString("repository"),
            DigestIndex = serializer.TranslateDigest(digest),
        };
        Assert.Equal(record.NameIndex, serializer.TranslateString("repository"));
        Assert.Equal(record.DigestIndex, serializer.TranslateDigest((byte[])digest.Clone()));
        serializer.WriteTables();
        serializer.WriteRecord(record);

        stream.Position = 0;
        var deserializer = new NBCompactDeserializer(new Dictionary<long, Type> { [0x10] = typeof(SampleRecord) }, stream);
        var read = (SampleRecord)deserializer.Load().Single();

        Assert.Equal(-300, read.Count);
        Assert.Equal(1L << 40, read.Size);
        Assert.Equal("größe", read.Name);
        Assert.Equal(new byte[] { 1, 2, 3 }, read.Data);
        Assert.Equal("repository", deserializer.TranslateString(read.NameIndex));
        Assert.Equal(digest, deserializer.TranslateDigest(read.DigestIndex));
    }

    [Fact]
    public void RetentionReportTypeMapReadsAnItemValuation()
    {
        var stream = new MemoryStream();
        new NBCompactSerializer(stream).WriteRecord(new Cube.Interface.Retention.SURItemValuation { D = 4, Valuation = 2 });

        stream.Position = 0;
        var read = (Cube.Interface.Retention.SURItemValuation)new NBCompactDeserializer(new Cube.Interface.Retention.RetentionReportTypeSet().GetTypeMap(), stream).Load().Single();

        Assert.Equal((4, 2), (read.D, read.Valuation));
    }
}
