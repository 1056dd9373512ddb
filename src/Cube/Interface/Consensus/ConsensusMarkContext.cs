using Cube.Interface.Bulk;
using Cube.Interface.Consensus;
using Cube.Interface.Database;
using Cube.Interface.Media;
using Cube.Interface.Messages;
using Cube.Interface.Network;
using System;

namespace Cube.Interface.Consensus {
  public class ConsensusNodeCounterSummary {
    public int NumberOfLocalStates;
  }
}

namespace Cube.Interface.Mark {
  public class MarkParameters {
    public CubeMethod     Method;
    public Address   AffectedNode;
    public MarkCode          Code;
    public IMessageRequest OriginalRequest;
    public IMasterList         MasterList;
    public object                    Origin;
    public int                   Redundancy;
    public MarkResultElement        Element;

    /// <summary>
    /// Redundancy defaults to 2 unless a constructor overrides it.
    /// </summary>
    public MarkParameters()
    {
      Redundancy = 2;
    }

    /// <summary>
    /// Takes the redundancy from the node's MinimumRedundancy setting, replacing the default of 2.
    /// node must not be null.
    /// </summary>
    public MarkParameters(IConsensusNode node, IMessageRequest request)
      : this()
    {
      AffectedNode    = node.Address;
      OriginalRequest = request;
      Redundancy      = node.Settings.MinimumRedundancy;
    }

    /// <summary>
    /// Method defaults to None when the caller does not give one.
    /// </summary>
    public MarkParameters(MarkCode code, CubeMethod method = CubeMethod.None)
      : this()
    {
      Method = method;
      Code   = code;
    }
  }

  /// <summary>
  /// Describes the event arguments to be passed to the Report event.
  /// </summary>
  public class MarkReportEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the result context.
    /// </summary>
    public IMarkContext Context { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MarkReportEventArgs"/>
    /// class with the specified parameters.
    /// </summary>
    /// <param name="context">context for the result.</param>
    public MarkReportEventArgs(IMarkContext context)
    {
      Context = context;
    }
  }
}
