using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DRATAVEL.Replication;
using DRATAVEL.Replication.Data;
using Xunit;

namespace DRATAVELHostProgram.Tests.DRATAVEL;

public class CUBE4711BackupFileTests
{
    [Fact]
    public async Task ABackupWithTwoMegabytesOfContentIsReadBack()
    {
        var key = Enumerable.Repeat((byte)7, 32).ToArray();
        var restored = new MemoryStream();
        var backup = new CUBE4711BackupFile
        {
            IncludeContent = true,
            ContentSource = k => Task.FromResult<Stream>(new MemoryStream(new byte[2 * 1024 * 1024])),
            ContentSink = (k, s) => { s.CopyTo(restored); return Task.FromResult(k); },
        };
        await backup.Open(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        await backup.Write(new ReplicationReadResult
        {
            Header = new ReplicationHeader { StorageKey = key, IsEffective = true },
            Records = new List<ReplicationRecord> { new ContentReplicationRecord { ContentKey = key } },
            Trailer = new ReplicationTrailer { LastRTS = DateTime.UtcNow, IsEffective = true },
        });

        var read = await backup.GetRecords();

        Assert.Single(read.Records);
        Assert.Equal(2 * 1024 * 1024, restored.Length);
    }
}
