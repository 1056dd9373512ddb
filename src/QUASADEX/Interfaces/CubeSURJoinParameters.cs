/*
 * Plain data carriers for CubeSUR join, report and utilization requests and for a policy
 * generation set; none of them validates what is assigned. The string constructor only sets
 * Contingent, and every other field keeps its default: null references, and zero for Disposition,
 * InstructionSequenceReceived, ChunkSize, LastSequence and Generation.
 */
using System.Collections.Generic;
using System.IO;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Language.Syntax;

using Cube;

namespace QUASADEX.Interfaces
{
  public class CubeSURJoinParameters
  {
    public string   Contingent;
    public byte[]   LNA;
    public byte[]  StorageID;
    public object[]  Items;
    public int  Disposition;
    public long InstructionSequenceReceived;

    public CubeSURJoinParameters ()
    {
    }

    public CubeSURJoinParameters ( string contingent )
    {
      Contingent = contingent;
    }
  }

  public class CubeSURReportParameters
  {
    public string   Contingent;
    public byte[]   LNA;
    public string   Specifier;
    public dynamic  ContentType;
    public Stream   Content;
    public byte[]  StorageID;
  }

  public class CubeSURUtilizationQuery
  {
    public string            Contingent;
    public string            KindRequested;
    public List<byte[]>       PolicyKeys;
    public int                ChunkSize;
    
    public byte[]  StorageID;
    public long               LastSequence;
  }

  public class CubeSURPolicyGenerationSet
  {
    public List<byte[]>  PolicyKeys;   // accepted
    public long           Generation;
  }
}
