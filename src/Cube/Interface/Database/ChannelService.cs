/*
 * Data shapes passed between the consensus layer and the SQL and media storage layer: where a
 * media container and a media file live, and the parameters and results for attach, detach, PUT
 * and HEAD operations, including retention parameters. Few members compute anything: the location
 * paths, the writable check, generation defaulting and the modified flag; the rest are fields
 * filled by callers. Several array and list members start empty instead of null, so callers can
 * iterate them without a check.
 */
using Cube.Attributes;
using Cube.Interface.Algorithm;
using Cube.Interface.Bulk;
using Cube.Interface.Certificates;
using Cube.Interface.Consensus;
using Cube.Interface.Events;
using Cube.Interface.Mark;
using Cube.Interface.Media;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using Cube.Interface.Promotion;
using Cube.Transport;
using Cube.Transport.Network;
using Cube.Diagnostics;
using Common;
using Cube.Database;
using Cube.Database.Media;
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;

namespace Cube.Interface.Database {
  /// <summary>
  /// Identity and paths are readonly after construction; only IsReadOnly can change later.
  /// </summary>
  public class MediaContainerLocation {
    public readonly int                 ID;
    public readonly Guid           VolumeGuid;
    public readonly string    VolumeDirectory;
    public readonly string          LocalPath;
    public          bool        IsReadOnly;

    /// <summary>
    /// Uses LocalPath when it is set; otherwise builds a volume path from the GUID in braced "B"
    /// format, e.g. "ms-volume:{...}:" joined with VolumeDirectory by Path.Combine.
    /// </summary>
    public string Location => LocalPath ?? Path.Combine($"ms-volume:{VolumeGuid.ToString("B")}:", VolumeDirectory);

    public MediaContainerLocation(int id, string localpath, Guid volumeguid, string volumedirectory)
    {
      ID              = id; 
      LocalPath       = localpath; 
      VolumeGuid      = volumeguid; 
      VolumeDirectory = volumedirectory;
    }
  }

  public class MediaLocator {
    public int                           LMID;
    public byte[]                    MediaKey;
    public MediaContainerLocation   Container;
    public string                    FileName;
    public MediaState                    State;
    public long                         Length;

    /// <summary>
    /// Throws ArgumentException with a separate code for a missing container and for a missing file
    /// name, checking the container first, so it is only usable on a fully populated locator.
    /// </summary>
    public string Location => Path.Combine(
      (Container?.Location ?? throw new ArgumentException($"E2448-03: [{this}] does not have a container.")),
      (FileName ?? throw new ArgumentException($"E2448-04: [{this}] filename required.")));

    /// <summary>
    /// Only the Writable state counts as writable; every other state reads as false.
    /// </summary>
    public bool IsWritable => (State == MediaState.Writable);
  }

  public class MediaStreamDescriptor {
    public byte[] Digest;
    public long   Offset;
    public long   Length;
  }
}

namespace Cube.Interface.Database {
  public class SQLAttachmentParameters {
    public int                      ATID;
    public int                  AnchorID;
    public int               ContentType;
    public int                 ContentID;
    public int                   IndexID;
    public CanonicalAccessControl  CACL;
    public AccessModificationMode ACLMode;

    public DateTime InsertTime;
    public DateTime UpdateTime;
    public DateTime DeleteTime;

    public SQLAttachmentSignature[] Signatures;
    public bool                       FromImport;
    public bool                    WantRetentions;

    /// <summary>
    /// Defaults to an empty array so retention handling can loop without a null check; Signatures
    /// has no default and stays null until assigned.
    /// </summary>
    public SQLRetentionParameter[]  Retentions = new SQLRetentionParameter[0];
  }

  public class SQLAttachmentSignature {
    public int                 SignerID;
    public AttachmentSignature Signature;
    public int                 SignatureType;
    public byte[]              VerifyData;
  }

  public class SQLDetachParameters {
    public int                         ATID;
    public DateTime               TimeStamp;
    public bool                 WantRetentions;

    /// <summary>
    /// Empty by default, like the attach parameters, so a detach without retentions passes an empty
    /// list.
    /// </summary>
    public SQLRetentionRemoveParameter[] Retentions = new SQLRetentionRemoveParameter[0];
  }

  public class SQLAttachmentResult {
    public AttachmentDisposition Disposition;

    public DateTime InsertTime;
    public DateTime UpdateTime;
    public DateTime DeleteTime;

    public int                   CACL;
    public RetentionBulkContainer Retention; 
  }
}


namespace Cube.Interface.Database {
  public class SQLParametersPUT {
    public byte[]         D;
    public long           T;

    public SQLContentDataFormat   DataFormat;
    public System.IO.Stream   ContentStream;
    public MediaStreamLocator ContentLocator;
    public long                 ContentLength;
    public bool                  DisableRetention;
    /// <summary>
    /// Empty by default; DisableRetention is a separate flag and is not derived from this list.
    /// </summary>
    public SQLRetentionSetParameter[] Retentions = new SQLRetentionSetParameter[0];
  }

  public class SQLResultPUT {
    public int      ID;
    /// <summary>
    /// Created up front so results can be appended directly.
    /// </summary>
    public List<SQLRetentionResult>   RetentionResults = new List<SQLRetentionResult>();
  }
}

namespace Cube.Interface.Database {
  public class SQLResultHEAD {
    public int                  DataID;
    public bool                HasData;
    public long                   Size;

    /// <summary>
    /// Neither array has a default; both stay null until filled.
    /// </summary>
    public SQLRetentionInfo[] RetentionInfos;
    public IDataStorageBinding[]   StorageBindings;
  }
}


namespace Cube.Interface.Database {
  public class SQLRetentionInfo {
    public int                    PAID;
    public RetentionPolicyClass     QR;
    public long                Generation;
  }

  public abstract class SQLRetentionParameter {
    public int                    PAID;
    public readonly RetentionPolicyClass     QR;
    public          long          Generation { get; private set; }

    public SQLRetentionParameter(RetentionPolicyClass policyclass, long generation)
    {
      QR         = policyclass;
      Generation = generation;
    }

    /// <summary>
    /// Sets the generation only while it is still 0 and returns the same instance for chaining, so
    /// a nonzero generation is never replaced. Example: built with 0, WithGeneration(7) yields 7,
    /// and a later WithGeneration(9) leaves 7.
    /// </summary>
    public SQLRetentionParameter WithGeneration(long generation)
    {
      Generation = (Generation == 0 ? generation : Generation);
      return this;
    }
  }

  public class SQLRetentionSetParameter : SQLRetentionParameter {
    public long      ContentWeight { get; }

    public SQLRetentionSetParameter(RetentionPolicyClass qr, long g, long cw = 0): base(qr, g)
    {
      // ContentWeight is 0 when the argument is omitted.
      ContentWeight = cw;
    }
  }

  public class SQLRetentionRemoveParameter : SQLRetentionParameter {
    public SQLRetentionRemoveParameter(RetentionPolicyClass qr, long g) : base(qr, g) {}
  }

  public class SQLRetentionResult
  { 
    public int ID;
    public int PAID;
    public RetentionResultFlags StatusFlags;
    /// <summary>
    /// True when any status flag bit is set; only a zero value means unchanged.
    /// </summary>
    public bool WasModified => StatusFlags != 0;
    public long Generation;
  }
}
