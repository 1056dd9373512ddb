using System;
using System.IO;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Factory;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Serialization;
using Xunit;

namespace DRATAVELHostProgram.Tests.BRIVOTEC;

public class ContingentMessageSerializerTests
{
    static ContingentMessageSerializerTests()
    {
        NetworkAddressManager.Security.SetDefaultKey(System.Security.Cryptography.RSA.Create(2048));
    }

    [Fact]
    public void AMasterMessageCarriesTheKeysMasterListAcrossTheWire()
    {
        var key = ConsensusKeyFactory.FromBytes(new byte[32] { 7, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31 });
        var members = new[] { NetworkAddressManager.AllocateAddress("M"), NetworkAddressManager.AllocateAddress("M") };
        var master = new MasterMessage
        {
            Key = key,
            Disposition = MasterDisposition.primary,
            List = new MasterList(key, members, 3, new DateTime(2026, 12, 13, 0, 0, 0, DateTimeKind.Utc), null)
        };
        var serializer = new ContingentMessageSerializer();
        var wire = new MemoryStream();

        using (var writer = new MessageWriter(wire, true))
            serializer.Serialize(writer, master);
        wire.Position = 0;
        MasterMessage read;
        using (var reader = new MessageReader(wire, true))
            read = (MasterMessage)serializer.Deserialize(new MessageType(global::BRIVOTEC.Network.MessageKind.Master), reader);

        Assert.Equal(key.Bytes, read.Key.Bytes);
        Assert.Equal(MasterDisposition.primary, read.Disposition);
        Assert.Equal(3, read.List.Sequence);
        Assert.Equal(members, read.List.Members);
        Assert.Equal(key.Bytes, read.List.ConsensusKey.Bytes);
    }
}
